/*
 * Shows one message in a bouncing modal and handles what the reader can do with it: close it,
 * delete a private message, open an essay explanation, jump to a map hex, or open a link.
 * SetMessage clears the previous message and then fills the timestamp, sender, title and content.
 * It also resizes the content rect from the sizes cached in Awake. Links in the title and content
 * raise events that Awake wires to the handlers here. Deleting goes through a yes/no confirmation,
 * and the _isClicking flag allows only one confirmation to be open at a time.
 */
using Valderix.AnalyticsEvents;
using Valderix.Exceptions;
using Valderix.Messages;
using DG.Tweening;
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;
using UnityEngine.Events;

public class ModalMessageDetail : ModalBounce
{
    public delegate void BeforeMessageDelete(Message msg);
    
    public Text txtTimestamp;
    public Text txtSender;
    public TMPro.TMP_Text txtTitle;
    public TMP_TextLink textLinkTitle;
    public TMPro.TMP_Text txtContent;
    public TMP_TextLink textLinkContent;
    public Button btnClose;
    public Button btnDelete;
    public Button btnAction;
    
    private Message _message;
    private float _initContentHeight;
    private RectTransform _contentRect;
    private Vector2 _contentOrgSize;
    private BeforeMessageDelete _beforeDeleteCallback;
    private bool _isPrivateMessage;
    private bool _isClicking;

    private void Awake()
    {
        SetModalTransform(transform);
        btnClose.onClick.AddListener(CloseModal);
        btnDelete.onClick.AddListener(ShowDeleteConfirmation);
        // The action button opens the explanation for the first essay qid found in the title's
        // links.
        btnAction.onClick.AddListener(()=>ShowExplanation(textLinkTitle.FirstTextLinkEssayQid));

        textLinkContent.onGoToMap.AddListener(GoToMapClick);
        textLinkContent.onAnchorClick.AddListener(AnchorClick);
        textLinkTitle.onGoToMap.AddListener(GoToMapClick);
        textLinkTitle.onViewEssay.AddListener(ShowExplanation);
        textLinkTitle.onAnchorClick.AddListener(AnchorClick);
        
        // The content rect's initial height and size are cached before any message changes them.
        // SetMessageContent and Reset measure against these values.
        _contentRect = (RectTransform) txtContent.transform;
        _initContentHeight = _contentRect.rect.height;
        _contentOrgSize = _contentRect.sizeDelta;
        InitBouncePanel();
    }
    
    public void SetBeforeDeleteListener(BeforeMessageDelete callback)
    {
        _beforeDeleteCallback = callback;
    }

    public async void SetMessage(Message msg)
    {
        Reset();
        _message = msg;
        SetTimestamp();
        SetSender();
        SetMessageContent();
        txtTitle.text = _message.title;

        _isPrivateMessage = _message is PrivateMessage;
        // The delete and action buttons are set one Update frame after the title text is assigned,
        // and only then is HasTextLinkViewEssay read.
        await UniTask.DelayFrame(1, PlayerLoopTiming.Update);
        
        // Only private messages whose title has no essay link get a delete button. Any message
        // whose title has an essay link gets the action button instead.
        btnDelete.gameObject.SetActive(_isPrivateMessage && !textLinkTitle.HasTextLinkViewEssay);
        btnAction.gameObject.SetActive(textLinkTitle.HasTextLinkViewEssay);
    }
    
    private async void DeleteMessage()
    {
        // Clears the guard set by ShowDeleteConfirmation so that a later delete can ask again.
        _isClicking = false;
        Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, "", ModalFactory.HasProgress.No, 1f);
        // The listener runs before the server call, so it sees the message while it still exists
        // on the server.
        _beforeDeleteCallback?.Invoke(_message);
        Singleton<AnalyticsManager>.Instance.Log(MessageEvents.ClickDeletePrivateMsg());
        try
        {
            await Singleton<MessageCenter>.Instance.DeleteMessage(_message);
        }
        catch (Exception err)
        {
            Singleton<ErrorManager>.Instance.ReportExceptionError(err);
        }
        finally
        {
            // Both calls sit in finally, so the notice is shown and the loading modal is hidden
            // whether or not DeleteMessage threw.
            Singleton<ModalFactory>.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get("Map/MessageDeleted"), TMPro.TextAlignmentOptions.Center);
            Singleton<ModalFactory>.Instance.HideLoadingModal(); 
        }
        Hide();
    }

    private void ShowDeleteConfirmation()
    {
        if (_isClicking) return;
        _isClicking = true;
        // Yes calls DeleteMessage, which resets the guard. No resets the guard directly.
        Singleton<ModalFactory>.Instance.ShowConfirm(Modal.ConfirmType.YesNo,
            I2.Loc.ScriptLocalization.Get("Global/ConfirmDelete"), DeleteMessage, () =>
            {
                _isClicking = false;
            });
    }
    
    private void CloseModal()
    {
        Hide();
    }
    
    private void SetMessageContent()
    {
        txtContent.text = _message.content;
        //強制首先式從0開始
        float offsetY = 0;
        // The sizeDelta y is the extra height beyond the initial height. For example, with an
        // initial height of 300 and a preferred height of 420 the extra is 120; with a preferred
        // height of 200 it stays 0.
        _contentRect.sizeDelta = new Vector2(_contentOrgSize.x, offsetY);
        if (txtContent.preferredHeight >= _initContentHeight)
        {
            offsetY = txtContent.preferredHeight - _initContentHeight;
        }
        _contentRect.sizeDelta = new Vector2(_contentOrgSize.x, offsetY);
    }

    private void Reset()
    {
        _message = null;
        txtTimestamp.text = "";
        txtTitle.text = "";
        txtContent.text = "";
        txtSender.text = "";
        // Puts the content rect back to the size cached in Awake before the next message is
        // measured.
        _contentRect.sizeDelta = _contentOrgSize;
    }

    private void SetTimestamp()
    {
        // Public messages show their release time and every other message shows its creation time.
        // The time is converted to local time and formatted with the invariant culture.
        txtTimestamp.text = _message is PublicMessage msg ? msg.releaseTime.ToLocalTime().ToString(CultureInfo.InvariantCulture)
                    : _message.createdAt.ToLocalTime().ToString(CultureInfo.InvariantCulture);
    }

    private void SetSender()
    {
        // Message types other than public or private keep the empty sender that Reset left.
        if (_message is PublicMessage)
        {
            txtSender.text = I2.Loc.ScriptLocalization.Get("Message/PublicMessage");
        }
        else if (_message is PrivateMessage privateMsg)
        {
            txtSender.text = privateMsg.senderShowName;
        }
    }
    
    private async static void ShowExplanation(int qid)
    {
        try
        {
            await Singleton<ExplanationView>.Instance.ShowEssayExplanation(qid);
        }
        finally
        {
            Singleton<ModalFactory>.Instance.HideLoadingModal();
        }
    }

    private void GoToMapClick(string userName, int x, int y)
    {
        // Fills the {User} placeholder of the localized prompt with the clicked user's name. The
        // map jump happens only if the user confirms.
        var checkMsg = I2.Loc.ScriptLocalization.Get("Message/GoToMapCheck").Replace("{User}", userName);
        Singleton<ModalFactory>.Instance.ShowConfirm(Modal.ConfirmType.YesNo, checkMsg, () => GoToMap(x, y));
    }

    private static void AnchorClick(string href)
    {
        Application.OpenURL(href);
    }

    private async void GoToMap(int x, int y)
    {
        // Closes this modal and toggles the message panel and the info panel, then moves the
        // camera. After a two-second wait it selects the target hex.
        CloseModal();
        Singleton<MapMenu>.Instance.info.messagePanel.TogglePanel();
        Singleton<MapMenu>.Instance.info.TogglePanel();
        await Singleton<CameraView>.Instance.MoveTo(new HexCoord(x, y), 0.5f);
        await UniTask.Delay(TimeSpan.FromSeconds(2));
        await Singleton<HexagonSelectManager>.Instance.SelectHexagonOn(new HexCoord(x, y));
    }
}
