/*
 * Shows and hides one agreement text panel. Show activates the content and, when a scroller
 * calculator is assigned, resizes its content rect to fit text. The close button, bound in Awake,
 * deactivates the content again.
 */
using UnityEngine;
using UnityEngine.UI;

public class AgreementPanel : MonoBehaviour
{
    public GameObject content;
    public ScrollerContentCaculator contentParent;
    public Button btnCloseAgreement;
    private void Awake() {
        SetupListeners();
    }
    public void Show()
    {
        content.SetActive(true);
				if (contentParent != null) {
					contentParent.InitializeScrollerContentRect(ContentSizeFitter.FitMode.PreferredSize, ScrollerContentCaculator.ContentType.Text);
       	}
    }

    private void SetupListeners()
	{
		btnCloseAgreement.onClick.AddListener(CloseAgreement);
	}

	private void CloseAgreement()
	{
		content.SetActive(false);
	}
}
