/*
 * Holds one arena player, built either from a server JSON node or from the local User, and answers
 * status and prop questions about it. ParsePlayers runs each array element through ParsePlayer,
 * which also parses the player's props through ArenaProp.ParseProps. ArenaRoom.ParseRoom and
 * ArenaQuestion.ParseQuestion reach this code for their players and question provider.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

public class ArenaPlayer
{
    /// <summary>
    /// status is compared against these lowercase strings, and only pending and left are tested in
    /// this class.
    /// </summary>
    private const string UserStateWaiting = "waiting";
    private const string UserStateLoading = "loading";
    private const string UserStateReady = "ready";
    private const string UserStateAnswering = "answering";
    private const string UserStateResult = "result";
    private const string UserStateLeft = "left";
    private const string UserStatePending = "pending";
    
    public int id;
    public int gcId;
    public string status;
    public string nickname;
    public int numCorrect;
    public int numIncorrect;
    public string socketId;
    public int characterId;
    public string resumeDeadline;
    public int money;
    public int eggTicketCount;
    public int winCount;
    public int loseCount;
    public int level;
    public int playQuota; // 剩餘場次數目
    public int schoolId; // 道館ID
    public bool isLeft; // 猜拳時判斷的是玩家自己還是敵人
    public int totalContestCount; // 總對戰次數
    public float winRate; // 勝率
	/// <summary>
	/// Starts empty, so a player made by GetArenaPlayerFromUser answers false to every HasProps
	/// check; ParsePlayer replaces it with the parsed list.
	/// </summary>
	public List<ArenaProp> props = new List<ArenaProp>(); // 道具

    public static List<ArenaPlayer> ParsePlayers(JSONNode playersData)
    {
        var players = new List<ArenaPlayer> ();
        foreach (var playerData in playersData.AsArray) {
            players.Add(ParsePlayer(playerData));
        }
        return players;
    }

    public static ArenaPlayer ParsePlayer(JSONNode playerData)
    {
        // Three JSON keys differ from the field names: name fills nickname, propsInfo fills props,
        // and inside each prop amount fills remainCount. socketId, isLeft, totalContestCount and
        // winRate are not read here and keep their defaults. A prop that fails to parse throws out
        // of here, wrapped by ArenaProp.ParseProps.
        return new ArenaPlayer {
            id = playerData["id"].AsInt,
            gcId = playerData["gcId"].AsInt,
            status = playerData["status"].Value,
            nickname = playerData["name"].Value,
            numCorrect = playerData["numCorrect"].AsInt,
            numIncorrect = playerData["numIncorrect"].AsInt,
            characterId = playerData["characterId"].AsInt,
            resumeDeadline = playerData["resumeDeadline"].Value,
            money = playerData["money"].AsInt,
            eggTicketCount = playerData["eggTicketCount"].AsInt,
            winCount = playerData["winCount"].AsInt,
            loseCount = playerData["loseCount"].AsInt,
            level = playerData["level"].AsInt,
            playQuota = playerData["playQuota"].AsInt,
            schoolId = playerData["schoolId"].AsInt,
            props = ArenaProp.ParseProps(playerData["propsInfo"])
        };
    }

	public static ArenaPlayer GetArenaPlayerFromUser(User user)
	{
		// id and gcId both take gc.id; status stays null, so IsDisconnected is false for such a
		// player.
		var gc = user.Gc ();
		var arenaPlayer = new ArenaPlayer {
			id = gc.id,
			gcId = gc.id,
			nickname = user.nickname,
			characterId = gc.character_id,
			level = gc.level
		};
		return arenaPlayer;
	}

    public bool IsDisconnected()
    {
        // Any status other than pending or left counts as connected, including null.
        return status == UserStatePending || status == UserStateLeft;
    }
    
    public bool HasPropsAutoCorrect()
    {
        // Each HasProps check is true when at least one prop has the matching skill type, whatever
        // its remainCount.
        return props.Any((prop) => prop.skillType == ArenaProp.SkillTypesAutoCorrect);
    }
    
    public bool HasPropsScoreOperate()
    {
        return props.Any((prop) => prop.skillType == ArenaProp.SkillTypesScoreOperate);
    }
    
    public bool HasPropsInterference()
    {
        return props.Any((prop) => prop.skillType == ArenaProp.SkillTypesInterference);
    }

    public bool HasPropsDeInterference()
    {
        return props.Any((prop) => prop.skillType == ArenaProp.SkillTypesDeInterference);
    }
}
