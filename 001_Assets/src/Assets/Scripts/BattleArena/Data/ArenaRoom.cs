/*
 * Parses an arena room node into its status, question counters and player list, the last through
 * ArenaPlayer.ParsePlayers.
 */
using System.Collections.Generic;
using SimpleJSON;

public class ArenaRoom
{
    /// <summary>
    /// status is compared to these uppercase values, unlike the lowercase player states in
    /// ArenaPlayer.
    /// </summary>
    public const string RoomStateInitial = "INITIAL";
    public const string RoomStateLoading = "LOADING";
    public const string RoomStateFighting = "FIGHTING";
    public const string RoomStateFinished = "FINISHED";

    public string id;
    public string status;
    public int maxPlayers;
    public int maxQuestions;
    public int curQuestion;
    public List<ArenaPlayer> players;

    public static ArenaRoom ParseRoom(JSONNode roomData)
    {
		// Logs the raw room node to the Unity console before parsing it.
		UnityEngine.Debug.Log (roomData);
        return new ArenaRoom {
            id = roomData["id"].Value,
            status = roomData["status"].Value,
            maxPlayers = roomData["maxPlayers"].AsInt,
            maxQuestions = roomData["maxQuestions"].AsInt,
            curQuestion = roomData["curQuestion"].AsInt,
            players = ArenaPlayer.ParsePlayers(roomData["players"])
        };
    }
}
