/*
 * Drives a single-room chat screen over the /chatroom realtime namespace. Awake requests the room
 * list and registers listeners; when the rooms arrive, the first room is joined and its history
 * requested. Sent and pushed messages both go through OnNewMessage into SetChatMessage, which
 * appends a line to txtChat. _currentRoom stays null until the room list reply has come back, so
 * sending depends on that reply.
 */
using System;
using System.Collections.Generic;
using DaltetoRealtime;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
public class ChatRoomManager : Singleton<ChatRoomManager>
{
    /// <summary>
    /// History per room id; each list is created once, then cleared and refilled on every fetch for
    /// that room.
    /// </summary>
    private readonly Dictionary<string, List<Chat>> _allMessages = new Dictionary<string, List<Chat>>();
    private readonly List<Room> _allRooms = new List<Room>();

    public Text txtChat;
    public InputField ifChat;
    public Button btnSubmit;
    public Button btnBack;
    
    private Room _currentRoom;


    private void Awake()
    {
        InitData();
        SubscribeActions();

        // Uses _currentRoom, which is set only after OnGetRooms has run, and empties the input
        // field after emitting.
        btnSubmit.onClick.AddListener(() =>
        {
            SendMessage(_currentRoom.Id, UserManager.Instance.currentUser.account, ifChat.text);
            
            ifChat.text = "";
        });

        btnBack.onClick.AddListener(() =>
        {
            // Closes the chatroom namespace before switching to the map scene.
            ActionChatRoom.Disconnect();
            ScenesController.ToScenes("HexagonMap");
        });
    }

    private void InitData()
    {
        // Only failures while emitting the request land in this catch; the reply is handled later
        // in OnGetRooms, outside it.
        try
        {
            GetRooms();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    private void SubscribeActions()
    {
        RealtimeCenter.Instance.SubscribeAction(ActionChatRoom.OnReconnect());
        RealtimeCenter.Instance.SubscribeAction(ActionChatRoom.OnNewMessage(OnNewMessage));
    }

    private void SetCurrentRoom()
    {
        // An empty room list stops here, before JoinRoom or GetMessages are emitted.
        if (_allRooms.Count == 0)
        {
            throw new Exception("No rooms available");
        }

        _currentRoom = _allRooms[0];

        RealtimeCenter.Instance.EmitAction(
            ActionChatRoom.JoinRoom(_currentRoom.Id, UserManager.Instance.currentUser.account));
    }

    private void GetRooms()
    {
        RealtimeCenter.Instance.EmitAction(ActionChatRoom.GetRooms(OnGetRooms));
    }

    private void GetMessages(string roomId)
    {
        // Wraps the ack so the handler knows which room the reply belongs to.
        RealtimeAction.OnActionResponse res = (response) => OnGetMessages(response, roomId);
        RealtimeCenter.Instance.EmitAction(ActionChatRoom.GetMessages(roomId, res));
    }

    private void SendMessage(string roomId, string username, string message)
    {
        RealtimeCenter.Instance.EmitAction(
            ActionChatRoom.SendMessage(roomId, username, message, OnNewMessage));
    }


    private void OnGetRooms(ActionResponse response)
    {
        // Cleared first so a repeated reply replaces the list instead of appending to it.
        _allRooms.Clear();

        foreach (JSONNode roomData in response.ResponseJsonObj.AsArray)
        {
            Room room = new Room
            {
                Id = roomData["id"].Value, Created = roomData["created"].Value, Name = roomData["name"].Value,
                Owner = roomData["owner"].Value
            };

            _allRooms.Add(room);
        }

        // the rooms arrive in this ack, after InitData has returned
        SetCurrentRoom();
        GetMessages(_currentRoom.Id);
    }

    private void OnGetMessages(ActionResponse response, string roomId)
    {
        // TryGetValue keeps a second fetch for the same room from calling Add on an existing key,
        // which would throw.
        if (!_allMessages.TryGetValue(roomId, out List<Chat> messages))
        {
            messages = new List<Chat>();
            _allMessages.Add(roomId, messages);
        }

        messages.Clear();

        foreach (JSONNode chatData in response.ResponseJsonObj.AsArray)
        {
            Chat chat = new Chat
            {
                Id = chatData["id"].Value, Created = chatData["created"].Value, RoomId = chatData["roomId"].Value,
                Message = chatData["message"].Value, Username = chatData["username"].Value
            };

            messages.Add(chat);
        }
    }

    private void OnNewMessage(ActionResponse response)
    {
        SetChatMessage(response.ResponseJsonObj);
    }

    private void SetChatMessage(JSONNode chatData)
    {
        string username = chatData["username"].Value;
        string message = chatData["message"].Value;

        // For username u1 and message hi this appends <color=red>u1</color>: hi followed by a
        // newline, using Unity rich text.
        string txt = $"<color=red>{username}</color>: {message}\n";
        txtChat.text += txt;
    }
}
