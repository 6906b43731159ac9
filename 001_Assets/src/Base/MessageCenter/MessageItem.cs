/*
 * One row in a message list. SetMessage binds a message, updates the row, and rewires its buttons.
 * Callbacks supplied by the owning panel handle clicks and run before a deletion. The timestamp
 * uses releaseTime for public messages and createdAt otherwise, shown in local time with invariant
 * formatting.
 */
using System;
using System.Globalization;
using I2.Loc;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using Valderix.Messages;
using UniRx.Async;

public class MessageItem : MonoBehaviour
{
    public Text txtTimestamp;
    public TMP_Text textTitle;
    public Button bntMessageItem, btnUnread, btnDelete;

    private Valderix.Messages.Message _message;
    private OnMessageItemClicked _onMsgItemClicked;
    private BeforeMessageItemDelete _beforeMsgItemDelete;

    public void SetMessage(Valderix.Messages.Message msg)
    {
        _message = msg;
        textTitle.text = _message.title;
        txtTimestamp.text = (_message is PublicMessage publicMessage)
            ? publicMessage.releaseTime.ToLocalTime().ToString(CultureInfo.InvariantCulture)
            : _message.createdAt.ToLocalTime().ToString(CultureInfo.InvariantCulture);

        // Delete appears only for read private messages, and the unread marker only for unread
        // messages.
        btnDelete.gameObject.SetActive(_message.isRead && _message is PrivateMessage);
        btnUnread.gameObject.SetActive(!_message.isRead);

        AddListener();
    }

    public void MarkAsRead()
    {
        // This changes the shared message object and the row's buttons locally. No server call is
        // made here.
        _message.isRead = true;
        if (_message is PrivateMessage)
        {
            btnDelete.gameObject.SetActive(true);
        }
        btnUnread.gameObject.SetActive(false);
    }

    public Valderix.Messages.Message GetMessage() => _message;

    public void SetOnMessageItemClickListener(OnMessageItemClicked action)
    {
        _onMsgItemClicked = action;
    }
    
    public void SetBeforeMessageItemDeleteListener(BeforeMessageItemDelete action)
    {
        _beforeMsgItemDelete = action;
    }

    private async void DeleteMessage()
    {
        // _message is captured first because the pre-delete callback can rebind this row.
        // MessagePanel's handler re-renders the list, which calls SetMessage on the rows.
        var message = _message;
        // The callback runs before the server delete, so the list has already changed even if the
        // delete then fails.
        _beforeMsgItemDelete?.Invoke(message);
        
        try
        {
            await Singleton<MessageCenter>.Instance.DeleteMessage(message);
            Singleton<ModalFactory>.Instance.ShowMessage(ScriptLocalization.Get("Map/MessageDeleted"));
        }
        catch (Exception ex)
        {
            // Any failure is shown as the full exception text.
            Singleton<ModalFactory>.Instance.ShowMessage(ex.ToString());
        }
        finally
        {
            Singleton<ModalFactory>.Instance.HideLoadingModal();
        }
    }

    private void ShowDeleteConfirmation()
    {
        Singleton<ModalFactory>.Instance.ShowConfirm(
            Modal.ConfirmType.YesNo,
            ScriptLocalization.Get("Global/ConfirmDelete"),
            DeleteMessage);
    }

    private void AddListener()
    {
        // SetMessage runs on every rebind, so old handlers are cleared to keep them from stacking.
        // The lambdas read _message at click time, not at bind time.
        bntMessageItem.onClick.RemoveAllListeners();
        btnUnread.onClick.RemoveAllListeners();
        btnDelete.onClick.RemoveAllListeners();

        bntMessageItem.onClick.AddListener(()=>
        {
            _onMsgItemClicked?.Invoke(_message);
        });

        btnUnread.onClick.AddListener(() =>
        {
            _onMsgItemClicked?.Invoke(_message);
        });

        // Deletion always goes through a Yes/No confirmation first.
        btnDelete.onClick.AddListener(ShowDeleteConfirmation);
    }

    #region delegates

    public delegate void OnMessageItemClicked(Valderix.Messages.Message msg);
    public delegate void BeforeMessageItemDelete(Valderix.Messages.Message msg);

    #endregion
}
