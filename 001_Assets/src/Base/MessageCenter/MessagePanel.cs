/*
 * A slide-down panel that lists public, group, or private messages from MessageCenter. Rows come
 * from a pool of MessageItem objects, which grows by cloning the first one. Each tab toggle
 * renders its list when switched on, and opening the panel selects the public tab. Clicking a row
 * opens the detail modal, logs the message type, and marks the row read. Deleting a private
 * message, from a row or the detail modal, updates the private list and re-renders that tab.
 * Closing goes through MapMenu's back command.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UniRx.Async;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using Valderix;
using Valderix.AnalyticsEvents;
using Valderix.Messages;
using Message = Valderix.Messages.Message;

public class MessagePanel : SlideDownPanel
{
    public Toggle togglePublicMsg, toggleGroupMsg, togglePrivateMsg;

    public ModalMessageDetail modalMsgDetail;

    public List<MessageItem> messageItems;

    private void Start()
    {
        init();
        // messageItems[0] serves as the template and must exist. Only it is wired here; clones are
        // wired when they are created.
        messageItems[0].SetOnMessageItemClickListener(OnMessageItemClick);
        messageItems[0].SetBeforeMessageItemDeleteListener(BeforeMessageDelete);
        AddToggleListener();
        modalMsgDetail.SetBeforeDeleteListener(BeforeMessageDelete);
    }

    private void AddToggleListener()
    {
        togglePublicMsg.onValueChanged.AddListener(OnTogglePublic);
        toggleGroupMsg.onValueChanged.AddListener(OnToggleGroup);
        togglePrivateMsg.onValueChanged.AddListener(OnTogglePrivate);
    }

    private void OnTogglePublic(bool isOn)
    {
        if (isOn)
            ShowPublicMessage();
    }
    
    private void OnToggleGroup(bool isOn)
    {
        if (isOn)
            ShowGroupMessage();
    }

    private void OnTogglePrivate(bool isOn)
    {
        if (isOn)
            ShowPrivateMessage();
    }

    private void ShowPublicMessage()
    {
        Singleton<AnalyticsManager>.Instance.Log(MessageEvents.ClickPublicTab());
        ShowMessages(Singleton<MessageCenter>.Instance.GetPublicMessages());
    }

    private void ShowPrivateMessage()
    {
        Singleton<AnalyticsManager>.Instance.Log(MessageEvents.ClickPrivateTab());
        ShowMessages(Singleton<MessageCenter>.Instance.GetPrivateMessages());
    }

    private void ShowGroupMessage()
    {
        Singleton<AnalyticsManager>.Instance.Log(MessageEvents.ClickGroupTab());
        ShowMessages(Singleton<MessageCenter>.Instance.GetGroupMessages());
    }
    
    private void ShowMessages(IEnumerable<Message> messages)
    {
        // Example: 5 messages and 3 rows clone rows 3 and 4; 2 messages and 5 rows hide rows 2 to
        // 4. Each ToList call re-enumerates messages.
        for (int i = 0; i < messages.ToList().Count; i++)
        {
            if (i + 1 > messageItems.Count)
            {
                var newItem = Instantiate(messageItems[0].gameObject);
                newItem.SetParent(messageItems[0].transform.parent.gameObject);
                var newMsg = newItem.GetComponent<MessageItem>();
                messageItems.Add(newMsg);
                newMsg.SetOnMessageItemClickListener(OnMessageItemClick);
                newMsg.SetBeforeMessageItemDeleteListener(BeforeMessageDelete);
            }

            var message = messages.ToList()[i];
            messageItems[i].gameObject.SetActive(true);
            messageItems[i].SetMessage(message);
        }

        for (var i = messages.ToList().Count; i < messageItems.Count; i++)
        {
            messageItems[i].gameObject.SetActive(false);
        }
    }

    private void BeforeMessageDelete(Message msg)
    {
        RefreshListAfterDeleteItem(msg);
    }

    private void RefreshListAfterDeleteItem(Message msg)
    {
        // Only private messages are handled.
        if (!(msg is PrivateMessage delPrivateMsg))
        {
            return;
        }
        
        // Once a message with a matching id is found, the passed object is removed from the list
        // GetPrivateMessages returns. The private tab is then re-rendered, whichever tab was
        // showing.
        foreach (var msgInCenter in Singleton<MessageCenter>.Instance.GetPrivateMessages())
        {
            if (msgInCenter.id == delPrivateMsg.id)
            {
                Singleton<MessageCenter>.Instance.GetPrivateMessages().Remove(delPrivateMsg);
                break;
            }
        }
        ShowPrivateMessage();
    }
    
    private void OnMessageItemClick(Message msg)
    {
        modalMsgDetail.SetMessage(msg);
        modalMsgDetail.Show();
        if (msg is PrivateMessage) Singleton<AnalyticsManager>.Instance.Log(MessageEvents.ClickPrivteMsg());
        if (msg is GroupMessage) Singleton<AnalyticsManager>.Instance.Log(MessageEvents.ClickGroupMsg());
        if (msg is PublicMessage) Singleton<AnalyticsManager>.Instance.Log(MessageEvents.ClickPublicMsg());
        var messageItem = FindMessageItem(msg);
        // isRead is checked before MarkAsRead sets it, so a read message is left unchanged.
        if (messageItem != null && !msg.isRead)
        {
            messageItem.MarkAsRead();
        }
    }

    /// <summary>
    /// The first match among all pooled rows wins, inactive ones included, and id, title, and
    /// content must all be equal.
    /// </summary>
    private MessageItem FindMessageItem(Message msg)
    {
        return messageItems.FirstOrDefault(
            msgItem => msgItem.GetMessage().id == msg.id
                       && msgItem.GetMessage().title == msg.title
                       && msgItem.GetMessage().content == msg.content
        );
    }
    
    protected override bool IsMapPanel() => true;

    protected override void OnPanelSlidedIn()
    {
        // The list is refreshed before the base slide-in handler runs.
        RefreshMessage();
        base.OnPanelSlidedIn();
    }
    
    protected override void OnPanelSlidedOut()
    {
        Singleton<MessageCenter>.Instance.UpdateLastChkTimeLocal("");
    }

    public override void TogglePanel()
    {
        if (IsSliding) return;

        if (IsPanelHidden)
        {
            // Hide is registered as the back handler. Closing from the toggle runs the back
            // command instead of calling Hide directly.
            Singleton<MapMenu>.Instance.OnBackReceiver(Hide);
            PanelSlideIn();
        }
        else
            Singleton<MapMenu>.Instance.backCommandInvoke.ExecuteNext();
    }

    private void Hide()
    {
        modalMsgDetail.Hide();
        PanelSlideOut();
    }
    
    private void RefreshMessage()
    {
        // If the public toggle was off, setting it fires OnTogglePublic. The list is then rendered
        // and the tab click logged once there, and again two lines below.
        togglePublicMsg.isOn = true;
        Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, "");
        ShowPublicMessage();
        Singleton<ModalFactory>.Instance.HideLoadingModal();
    }
}
