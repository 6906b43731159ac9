/*
 * Keeps the client's public, private and group message lists, a cached set of pool messages for
 * one receiver, and the time messages were last checked. ForceRefreshAllMessages fetches
 * everything, and ParseMessages clears and refills the three lists in place before notifying
 * registered listeners. UpdateLastChkTimeLocal also notifies them. The last-check time lives in
 * two places: the server value in _lastChkTimeRemote and a local copy persisted through
 * PreferenceManager, and the local one falls back to the remote one when nothing is stored. Pool
 * messages are fetched per type and receiver and sent by id through SendPrivateMessageTo.
 */
using BestHTTP;
using Valderix.Exceptions;
using Valderix.Messages;
using CSharpFunctionalExtensions;
using UniRx.Async;
using DirtyWords.Extensions.Custom;
using System;
using System.Collections.Generic;
using UnityEngine;

public class MessageCenter : Singleton<MessageCenter>
{
    public delegate void OnMessageUpdated();
    /// <summary>
    /// Listeners are added and removed through the public callback methods and invoked with no
    /// arguments after message data or the local check time changes.
    /// </summary>
    private event OnMessageUpdated OnMessageUpdatedHandler;
    
    /// <summary>
    /// Format used to persist the local check time; the stored string is read back with
    /// DateTime.Parse.
    /// </summary>
    private const string DateTimeFormat = "yyyy/MM/dd HH:mm:ss";
    private DateTime _lastChkTimeRemote;
    private DateTime _lastChkTimeLocal;
    private DateTime _lastRefreshMessageTime;


    public void AddOnMessageUpdatedCallback(OnMessageUpdated callback)
    {
        OnMessageUpdatedHandler += callback;
    }

    public void RemoveOnMessageUpdatedCallback(OnMessageUpdated callback)
    {
        OnMessageUpdatedHandler -= callback;
    }

    public IEnumerable<PublicMessage> GetPublicMessages()
    {
        // Returns the live list field, so its contents change when the next refresh clears and
        // refills it.
        return _pubMsgs;
    }

    /// <summary>
    /// Sets the local check time from timestampString and persists it. The default empty string
    /// fails to parse, so a call with no argument falls into the catch: with nothing stored yet it
    /// copies the remote time, otherwise it uses the current time. Listeners are notified on every
    /// call.
    /// </summary>
    public void UpdateLastChkTimeLocal(string timestampString = "")
    {
        try
        {
            _lastChkTimeLocal = DateTime.Parse(timestampString);
        }
        catch
        {
            _lastChkTimeLocal = PreferenceManager.LastCheckMsgTime == "" ? _lastChkTimeRemote : DateTime.Now;
        }

        PreferenceManager.LastCheckMsgTime = _lastChkTimeLocal.ToString(DateTimeFormat);
        EmitOnMessageUpdated();
    }

    /// <summary>
    /// Returns the stored check time when it parses; otherwise it rewrites the stored value from
    /// the remote time and returns the field that call just set.
    /// </summary>
    public DateTime LastCheckTimestampLocal()
    {
        try
        {
            return DateTime.Parse(PreferenceManager.LastCheckMsgTime);
        }
        catch
        {
            UpdateLastChkTimeLocal(_lastChkTimeRemote.ToString(DateTimeFormat));
        }
        return _lastChkTimeLocal;
    }

    /// <summary>
    /// Returns the cached pool when type and receiver match the last fetch. Otherwise it posts a
    /// request and parses the reply into that same cached object. Any failure during the request or
    /// parsing yields PoolMessages.Empty instead of throwing.
    /// </summary>
    public async UniTask<PoolMessages> GetPoolMessages(string type, int receiverGcId)
    {
        // return cached version if receiver is the same
        if (_poolMessages.IsSameReceiver(type, receiverGcId))
            return _poolMessages;

        ValderixRequest req = APIPrivateMessages.GamecharacterMessage(type, receiverGcId);
        try
        {
            ServerResponse response = await Singleton<RequestManager>.Instance.DoQueryAsync(req, HTTPMethods.Post);
            ParsePoolMessages(type, response.GetJsonData());
            return _poolMessages;
        }
        catch
        {
            return PoolMessages.Empty;
        }

    }

    /// <summary>
    /// Return all private messages
    /// </summary>
    public List<PrivateMessage> GetPrivateMessages()
    {
        return _privateMsgs;
    }

    public IEnumerable<GroupMessage> GetGroupMessages()
    {
        return _groupMsgs;
    }

    /// <summary>
    /// Only private messages lead to a server call; other message kinds return without doing
    /// anything, and the local lists are unchanged in both cases until the next refresh.
    /// </summary>
    public async UniTask DeleteMessage(Message message)
    {
        if (message is PrivateMessage privateMessage)
            await DeletePrivateMessage(message);
    }

    /// <summary>
    /// Unlike GetPoolMessages, request errors are not caught here and reach the caller.
    /// </summary>
    public async UniTask ForceRefreshAllMessages()
    {
        ValderixRequest req = APIMessage.AllMessages();

        ServerResponse response = await Singleton<RequestManager>.Instance.DoGetQueryAsync(req);

        ParseMessages(response.GetJsonData());
    }

    public async UniTask<Result<int>> SendPrivateMessageTo(int receiverGcId, PoolMessage privateMsg)
    {
        ValderixRequest req = APIPrivateMessages.SendMsgWithReceiverGcId(privateMsg.Id, receiverGcId);
        ServerResponse response =
            await Singleton<RequestManager>.Instance.DoQueryAsync(req, HTTPMethods.Post);
        return ParseSendPrivateMessageResult(response.GetJsonData());
    }

    /// <summary>
    /// Scans public, then group, then private messages and returns at the first unread one; when
    /// all lists are empty the result is false.
    /// </summary>
    public bool HasNewMessages()
    {
        foreach (PublicMessage msg in _pubMsgs)
        {
            if (msg.isRead == false)
                return true;
        }
        foreach (GroupMessage msg in _groupMsgs)
        {
            if (msg.isRead == false)
                return true;
        }
        foreach (PrivateMessage msg in _privateMsgs)
        {
            if (msg.isRead == false)
                return true;
        }
        return false;
    }


    private void EmitOnMessageUpdated()
    {
        OnMessageUpdatedHandler?.Invoke();
    }

    private void ParseMessages(Dictionary<string, dynamic> data)
    {
        // Clearing first makes each refresh a full replacement rather than a merge.
        _pubMsgs.Clear();
        _privateMsgs.Clear();
        _groupMsgs.Clear();
        var strTs = "";
        if (data.ContainsKey("last_check_timestamp") && data["last_check_timestamp"] != null)
            strTs = data["last_check_timestamp"].ToString();
        // A server timestamp seeds the local check time only when none is stored, so an existing
        // local value survives refreshes.
        if (string.IsNullOrEmpty(strTs) == false)
        {
            _lastChkTimeRemote = DateTime.Parse(strTs);
            if (PreferenceManager.LastCheckMsgTime == "")
                UpdateLastChkTimeLocal(strTs);
        }
        else
        {
            // Without a server timestamp the local check time is pushed about 99999 days into the
            // past, before any message time.
            DateTime ts = DateTime.Now.AddDays(-99999);
            UpdateLastChkTimeLocal(ts.ToString("yyyy/MM/dd hh:mm:ss"));
        }

        // Each of these keys must be present, because a missing key makes the Dictionary indexer
        // throw KeyNotFoundException.
        ParsePublicMessage(data["public_msgs"] as List<dynamic>);
        ParsePrivateMessage(data["private_msgs"] as List<dynamic>);
        ParseGroupMessage(data["group_msgs"] as List<dynamic>);

        EmitOnMessageUpdated();
    }

    /// <summary>
    /// Builds the receiver details and message list from the reply and writes them into the cached
    /// pool under the given type. A null profile picture becomes an empty string, and each message
    /// is tagged with the requested type.
    /// </summary>
    private void ParsePoolMessages(string type, IDictionary<string, dynamic> data)
    {
        if (data == null) throw new ArgumentNullException(nameof(data), "Pool Message data cannot be null");
        
        var receiverInfo = (Dictionary<string, dynamic>)data["receiver_info"];

        int receiverId = Convert.ToInt32(receiverInfo["id"]);
        int receiverLevel = Convert.ToInt32(receiverInfo["level"]);
        string receiverNickname = ((string)receiverInfo["nickname"].ToString()).SanitizeDirtyWordsWithLovePaGamO();
        string receiverProfilePic = receiverInfo["profile_pic"] == null ? string.Empty : receiverInfo["profile_pic"].ToString();
        int receiverRemainMsgCount = Convert.ToInt32(receiverInfo["remain_msg_count"]);
        var receiver = new ReceiverInfo(receiverId, receiverLevel, receiverNickname, receiverProfilePic, receiverRemainMsgCount);
        
        
        var messageList = (IEnumerable<dynamic>)data["message_list"];

        var messages = new List<PoolMessage>();
        foreach (var x in messageList)
        {
            int msgId = Convert.ToInt32(x["id"]);
            string msgContent = x["content"].ToString();
            var msg = new PoolMessage(msgId, msgContent, type);
            messages.Add(msg);
        }

        _poolMessages.SetReceiverMessages(type, receiver, messages);
    }

    /// <summary>
    /// The server returns the new message id in data, or -1 when the send is refused. For example,
    /// data "-1" becomes a failure carrying the quota exception's message, while "57" becomes
    /// Success(57).
    /// </summary>
    private static Result<int> ParseSendPrivateMessageResult(Dictionary<string, dynamic> data)
    {
        var resultId = Convert.ToInt32(data["data"].ToString());
        if (resultId != -1)
            return Result.Success(resultId);
        return Result.Failure<int>(new MessageQuotaNotEnoughException().Message);
    }

    private void ParsePublicMessage(List<dynamic> data)
    {
        foreach (dynamic item in data)
        {
            _pubMsgs.Add(PublicMessage.NewFromJson(item));
        }
    }

    private void ParsePrivateMessage(List<dynamic> data)
    {
        foreach (dynamic item in data)
        {
            _privateMsgs.Add(PrivateMessage.NewFromJson(item));
        }
    }

    private void ParseGroupMessage(List<dynamic> data)
    {
        foreach (dynamic item in data)
        {
            _groupMsgs.Add(GroupMessage.NewFromJson(item));
        }
    }

    /// <summary>
    /// Group private messages use the "Message" kind and others use "PrivateMsg". The cast relies
    /// on DeleteMessage having checked for PrivateMessage first.
    /// </summary>
    private static async UniTask DeletePrivateMessage(Message msg)
    {
        ValderixRequest req = APIMessage.DeletePrivateMessage(((PrivateMessage)msg).isGroupPrivateMessage ? "Message" : "PrivateMsg", msg.id);
        ServerResponse response = await Singleton<RequestManager>.Instance.DoQueryAsync(req, HTTPMethods.Post);
    }
    
    private readonly List<PublicMessage> _pubMsgs = new List<PublicMessage> { };
    private readonly List<PrivateMessage> _privateMsgs = new List<PrivateMessage> { };
    private readonly List<GroupMessage> _groupMsgs = new List<GroupMessage> { };

    /// <summary>
    /// the messages which you can choose a random message to send
    /// </summary>
    private readonly PoolMessages _poolMessages = PoolMessages.Empty;


}
