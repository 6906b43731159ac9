/*
 * Holds one arena ranking entry and builds it from a SimpleJSON node by copying each JSON key into
 * the matching field.
 */
using UnityEngine;
using SimpleJSON;

public class ArenaRanking {

	/// <summary>
	/// Reads numbers through AsInt or AsFloat and nickname as the raw string value.
	/// </summary>
	public static ArenaRanking ParseArenaRanking( JSONNode node ) {
		return new ArenaRanking(){
			playerGcId = node["playerGcId"].AsInt,
			characterId = node["characterId"].AsInt,
			winRate = node["winRate"].AsFloat,
			playerLevel = node["playerLevel"].AsInt,
			totalScore = node["totalScore"].AsInt,
			winCount = node["winCount"].AsInt,
			loseCount = node["loseCount"].AsInt,
			totalCount = node["totalCount"].AsInt,
			rank = node["rank"].AsInt,
			nickname = node["nickname"].Value
		};
	}

	public const string ModeWorld = "world";
	public const string ModeFriend = "friend";

	public int playerGcId;
	public int playerLevel;
	public int totalScore = 0;
	public int winCount = 0;
	public int loseCount = 0;
	public int totalCount = 0;
	public float winRate = 0f;
	public int rank;
	public int characterId;
	public string nickname;
	/// <summary>
	/// ParseArenaRanking does not set mode or isSelf, so they keep their defaults unless the caller
	/// assigns them.
	/// </summary>
	public string mode;

	public bool isSelf = false;

}
