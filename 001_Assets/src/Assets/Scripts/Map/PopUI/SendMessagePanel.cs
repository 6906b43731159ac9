/*
 * Drives the send-message modal for one receiver. Awake initialises the modal and registers a
 * close handler; that handler deactivates this panel and restores the map's back button.
 * RefreshReceiver loads the receiver's preset message pool and hands it to the modal. Show opens
 * the modal and hides the back button.
 */
using UniRx.Async;
using UnityEngine;

public class SendMessagePanel : MonoBehaviour
{
    public ModalSendMessage modalSendMessage;

    void Awake()
    {
        Assert();
        InitModalSendMessage();
    }

    public async UniTask RefreshReceiver(Hexagon infoHexagon)
    {
        // The hexagon's owner is refreshed first, so the receiver passed on is current rather than
        // cached.
        await infoHexagon.RefreshOwner();
        await RefreshReceiver(infoHexagon.GetOwner());
    }

    public async UniTask RefreshReceiver(User receiverUser)
    {
        // The receiver's is_friend flag picks which message pool is fetched, "friend" or "map".
        var groupName = receiverUser.Gc().is_friend ? "friend" : "map";
        var poolMessages = await Singleton<MessageCenter>.Instance.GetPoolMessages(
            groupName, receiverUser.Gc().id);
        modalSendMessage.RefreshModalSendMessage(receiverUser, poolMessages);
    }

    public void Show()
    {
        modalSendMessage.Show();
        Singleton<MapMenu>.Instance.HideBtnBack();
    }

    void Assert()
    {
    }

    void InitModalSendMessage()
    {
        modalSendMessage.InitModalSendMessage();
        SetOnModalMessageClosed();
        modalSendMessage.InitBouncePanel();
    }

    void SetOnModalMessageClosed()
    {
        modalSendMessage.SetOnModalClosed(OnModalMessageClosed);
    }

    void OnModalMessageClosed()
    {
        gameObject.SetActive(false);
        Singleton<MapMenu>.Instance.ShowBtnBack();
    }
}
