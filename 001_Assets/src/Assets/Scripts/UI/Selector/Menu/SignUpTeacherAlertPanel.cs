/*
 * Shows an alert with a localized message and two buttons; each button hides the panel, then
 * raises its public event, ToWeb or Confirm, for listeners elsewhere. Awake wires the buttons and
 * hides the panel, so it stays hidden until Show is called.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SignUpTeacherAlertPanel : MonoBehaviour
{
    public class WebClickedEvent : UnityEvent
    {
    }

    public class ConfirmClickedEvent : UnityEvent
    {
    }
	
    public readonly WebClickedEvent ToWeb = new WebClickedEvent();
    public readonly ConfirmClickedEvent Confirm = new ConfirmClickedEvent();

    [SerializeField]
    private Text textAlert;

    [SerializeField]
    private Button btnToWeb;
    [SerializeField]
    private Button btnConfirm;

    private void Awake()
    {
        btnToWeb.onClick.AddListener(HandleToWebClicked);
        btnConfirm.onClick.AddListener(HandleConfirmClicked);
		
        Hide();
    }

    public void Show()
    {
        textAlert.text = ScriptLocalization.Get("SignUp/TeacherAlertClick");
        // Show re-enables the web button every time, whatever state it was left in.
        btnToWeb.gameObject.SetActive(true);
        gameObject.SetActive(true);
    }
	
    private void HandleToWebClicked()
    {
        Hide();
        ToWeb.Invoke();
    }

    private void HandleConfirmClicked()
    {
        Hide();
        Confirm.Invoke();
    }
	
    private void Hide()
    {
        gameObject.SetActive(false);
    }
}
