/*
 * A bounce modal for sending a preset private message to one receiver. RefreshModalSendMessage
 * stores the receiver and message pool, fills the scroll list, and shows receiver info, the sender
 * avatar and the remaining quota. Each list item calls OnSendMessage. That checks the quota, sends
 * through MessageCenter, and plays a "sending" overlay followed by a "sent" overlay.
 * InitModalSendMessage must be called before use to set the transform and the close button.
 */
using CSharpFunctionalExtensions;
using I2.Loc;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class ModalSendMessage : ModalBounce
{
    public Image imgSender;
    public Image imgReceiver;
    public Text txtReceiverName;
    public Text txtReceiverLevel;
    public GameObject modalMsgWaitSending;
    public GameObject modalMsgSent;
    public GameObject goMsgWaitSending;
    public GameObject goMsgSent;
    public Text txtRemain;
    public StarView starViewRemain;
    public ScrollerContentCaculator scrollerContent;
    public ScrollPanelController scrollPanelController;
    public Button btnClose;
    /// <summary>
    /// The item-init delegate is created once in Awake and reused for every list refresh.
    /// </summary>
    ScrollPanelController.InitItemDetailEvent _callback;
    User _receiver;
    PoolMessages _poolMessages;
    /// <summary>
    /// This flag is written by SendMessage and read by SendMessageWithAnimation after both tasks
    /// finish. It is how the animation learns whether to show "sent".
    /// </summary>
    bool _isLastSendSucceed;

    public void InitModalSendMessage()
    {
        Assert();

        SetModalTransform(transform);

        AddListeners();
    }

    public void RefreshModalSendMessage(User receiver, PoolMessages poolMessages)
    {
        _receiver = receiver;
        _poolMessages = poolMessages;

        AddMessagesToList();
        UpdateReceiverView(poolMessages.ReceiverInfo);
        UpdateSenderView();
        // The starting quota comes from the pool's receiver info, and each successful send updates
        // it.
        UpdateRemainSendQuota(poolMessages.ReceiverInfo.RemainMessageCount);
    }

    void Assert()
    {
    }

    void Awake()
    {
        _callback = OnSendMessageItemAdded;
    }

    void UpdateReceiverView(ReceiverInfo receiver)
    {
        var receiverGc = _receiver.Gc();
        var receiverSprite = Singleton<CharacterManager>.Instance.GetCharacterHexSprite(receiverGc.Character().key);
        imgReceiver.sprite = receiverSprite;
        txtReceiverName.text = receiver.Nickname;
        txtReceiverLevel.text = receiver.Level.ToString();
    }

    void UpdateSenderView()
    {
        var senderGc = Singleton<UserManager>.Instance.CurrentGc();
        var senderSprite = Singleton<CharacterManager>.Instance.GetCharacterHexSprite(senderGc.Character().key);
        imgSender.sprite = senderSprite;
    }

    void UpdateRemainSendQuota(int quota)
    {
        var localizationParamsManager = txtRemain.gameObject.GetComponent<LocalizationParamsManager>();
        // The localised remaining-quota text is filled through the "QUOTA" parameter, and the star
        // view shows the same count.
        localizationParamsManager.SetParameterValue("QUOTA", quota.ToString());
        starViewRemain.SetStars(quota);
    }

    void AddMessagesToList()
    {
        var messages = _poolMessages.Messages;
        for (var i = 0; i < messages.Count; ++i)
            scrollPanelController.InitScrollPanelItem(i, messages[i], _callback);
        scrollPanelController.CloseSurplusItem();

        scrollerContent.MoveToTop();
    }

    void OnSendMessageItemAdded(GameObject obj, object data)
    {
        var sendMsgItem = obj.GetComponent<SendMessageItem>();
        sendMsgItem.SetMessage((PoolMessage)data, OnSendMessage);
    }

    void OnSendMessage(PoolMessage message)
    {
        // Zero or negative quota shows a localised "no quota" message, and nothing is sent.
        if (_poolMessages.ReceiverInfo.RemainMessageCount <= 0)
        {
            Singleton<ModalFactory>.Instance.ShowMessage(
                ScriptLocalization.Get("Map/SendMessage/NoQuota"),
                TMPro.TextAlignmentOptions.Center);
            return;
        }
        // The send task starts at once and is handed to the animation, which awaits it together
        // with the waiting overlay.
        SendMessageWithAnimation(SendMessage(_poolMessages.ReceiverInfo.Id, message));
    }

    async UniTask SendMessage(int receiverGcId, PoolMessage message)
    {
        var (isSucceed, isFailed, remainQuota, failedMessage) =
            await Singleton<MessageCenter>.Instance.SendPrivateMessageTo(receiverGcId, message);

        _isLastSendSucceed = isSucceed;
        if (isSucceed)
        {
            // On success the pool's receiver info is replaced with one holding the server's new
            // remaining quota, so the next quota check uses it.
            _poolMessages.UpdateReceiverInfo(_poolMessages.ReceiverInfo.UpdateRemainMessageQuota(remainQuota));
            UpdateRemainSendQuota(remainQuota);
        }
        else
        {
            Singleton<ModalFactory>.Instance.ShowMessage(failedMessage, TMPro.TextAlignmentOptions.Center);
        }
    }

    async void SendMessageWithAnimation(UniTask sendMessageTask)
    {
        // The waiting overlay runs for at least its 0.3 s fade plus 1.2 s, even if the request
        // finishes sooner.
        await UniTask.WhenAll(new[]
        {
            sendMessageTask,
            SetVisibleMessageWaitSending(true)
        });

        await SetVisibleMessageWaitSending(false);
        // On failure only the error message from SendMessage is shown; the "sent" overlay is
        // skipped.
        if (!_isLastSendSucceed)
            return;
        await SetVisibleMessageSent(true);

        await UniTask.Delay(System.TimeSpan.FromSeconds(1.2f));
        await SetVisibleMessageSent(false);
    }

    async UniTask SetVisibleMessageWaitSending(bool isShow)
    {
        // Calling this with false simply deactivates the overlay.
        if (isShow)
        {
            modalMsgWaitSending.SetActive(true);
            await Singleton<EffectUtil>.Instance.Fade(goMsgWaitSending, 0.3f, true);

            await UniTask.Delay(System.TimeSpan.FromSeconds(1.2f));
        }

        modalMsgWaitSending.SetActive(false);
    }

    async UniTask SetVisibleMessageSent(bool isShow)
    {
        if (isShow)
        {
            modalMsgSent.SetActive(true);
            // The "sent" overlay appears instantly (0 s fade) and fades out over 0.3 s before it
            // is deactivated.
            await Singleton<EffectUtil>.Instance.Fade(goMsgSent, 0f, true);
        }
        else
        {
            await Singleton<EffectUtil>.Instance.Fade(goMsgSent, 0.3f, false);
            modalMsgSent.SetActive(false);
        }
    }

    void AddListeners()
    {
        btnClose.onClick.AddListener(OnBtnCloseClicked);
    }

    void OnBtnCloseClicked()
    {
        Hide();
    }
}
