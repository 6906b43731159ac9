/*
 * Builds RealtimeAction descriptors for the /chatroom namespace used by ChatRoomManager;
 * Disconnect is the one member that acts directly, closing the namespace on RealtimeCenter.
 */
using DaltetoRealtime;

// ReSharper disable once CheckNamespace
public static class ActionChatRoom
{
    public const string Namespace = "/chatroom";

    private const string EventReconnect = "reconnect";
    private const string EventGetMessages = "getMessages";
    /// <summary>
    /// newMessage is used both for sending, in SendMessage, and for receiving pushes, in
    /// OnNewMessage.
    /// </summary>
    private const string EventNewMessage = "newMessage";
    private const string EventGetRooms = "getRooms";
    private const string EventJoinRoom = "joinRoom";
    private const string EventLeaveRoom = "leaveRoom";
    private const string EventSwitchRoom = "switchRoom";

    public static void Disconnect()
    {
        RealtimeCenter.Instance.Disconnect(Namespace);
    }

    public static RealtimeAction GetMessages(string roomId, RealtimeAction.OnActionResponse onGetMessages)
    {
        return new RealtimeAction(EventGetMessages, Namespace, new ActionData(roomId), onGetResponse: onGetMessages);
    }

    /// <summary>
    /// ChatRoomManager passes the same OnNewMessage handler it subscribes, so both the reply to a
    /// send and pushed messages render through SetChatMessage.
    /// </summary>
    public static RealtimeAction SendMessage(string roomId, string username, string message,
        RealtimeAction.OnActionResponse onNewMessage)
    {
        return new RealtimeAction(EventNewMessage, Namespace,
                actionEmitData: new ActionData(roomId, username, message), onGetResponse: onNewMessage);
    }

    public static RealtimeAction GetRooms(RealtimeAction.OnActionResponse onGetRooms)
    {
        return new RealtimeAction(EventGetRooms, Namespace, onGetResponse: onGetRooms);
    }

    /// <summary>
    /// Carries no response handler, so the join gets no callback here.
    /// </summary>
    public static RealtimeAction JoinRoom(string roomId, string username) =>
        new RealtimeAction(EventJoinRoom, Namespace, new ActionData(roomId, username));
    
    /// <summary>
    /// Takes no handler; ChatRoomManager subscribes it as is.
    /// </summary>
    public static RealtimeAction OnReconnect() => new RealtimeAction(EventReconnect, Namespace);

    public static RealtimeAction OnNewMessage(RealtimeAction.OnActionResponse onReceiveMessage) =>
        new RealtimeAction(EventNewMessage, Namespace, onGetData: onReceiveMessage);
}
