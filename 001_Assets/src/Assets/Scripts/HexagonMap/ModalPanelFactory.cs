/*
 * Shows one of two user info panels; the other-user panel is given its user before TogglePanel
 * runs.
 */
using UnityEngine;

public class ModalPanelFactory : Singleton<ModalPanelFactory>
{
	[SerializeField] private OtherUserInfoPanel otherUserInfoPanel;
	[SerializeField] private UserInfoPanel userInfoPanel;

	public void ShowOtherUserInfoPanel(User user)
	{
		otherUserInfoPanel.SetUser(user);
		otherUserInfoPanel.TogglePanel();
	}

	public void ShowUserInfoPanel()
	{
		userInfoPanel.TogglePanel();
	}
}
