/*
 * Shows one preset message as a tappable row in a list. SetMessage stores the message and a send
 * callback, then shows the message text. Awake wires the button once. A click plays a short pulse
 * animation and at the same time passes the stored message to the callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class SendMessageItem : MonoBehaviour
{
    public delegate void OnSendMessage(PoolMessage poolMessage);

    public Text txtMessage;
    public Button btnSendMessage;
    PoolMessage _message;
    OnSendMessage _onSendMessage;

    public void SetMessage(PoolMessage poolMessage, OnSendMessage onSendMessage)
    {
        Assert();

        _message = poolMessage;
        _onSendMessage = onSendMessage;

        SetMessageText();
    }

    void Assert()
    {
    }

    void Awake()
    {
        // The listener is removed before it is added, so the click handler is never registered
        // twice on this button.
        btnSendMessage.onClick.RemoveListener(OnSendMessageClicked);
        btnSendMessage.onClick.AddListener(OnSendMessageClicked);
    }

    void SetMessageText()
    {
        txtMessage.text = _message.Message;
    }

    async void AnimateClicked()
    {
        var startScale = new Vector3(1f, 1f, 1f);
        var expandScale = new Vector3(1.05f, 1.05f, 1.05f);
        var shrinkScale = new Vector3(0.95f, 0.95f, 0.95f);

        await Singleton<EffectUtil>.Instance.ChangeScale(gameObject, startScale, expandScale, 0.1f);
        await Singleton<EffectUtil>.Instance.ChangeScale(gameObject, expandScale, shrinkScale, 0.1f);
        await Singleton<EffectUtil>.Instance.ChangeScale(gameObject, shrinkScale, startScale, 0.1f);
    }

    void OnSendMessageClicked()
    {
        // AnimateClicked is async void and is not awaited, so the callback runs at once while the
        // 1 → 1.05 → 0.95 → 1 pulse (0.1 s per step) plays.
        AnimateClicked();
        _onSendMessage?.Invoke(_message);
    }
}
