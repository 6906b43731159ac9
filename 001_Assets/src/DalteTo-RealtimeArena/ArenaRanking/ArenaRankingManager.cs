/*
 * Fetches arena rankings from the server and keeps them for later reads. Both async refresh
 * methods first cache the current user and game character through PrepareUserInfo, post a request
 * through RequestManager and then parse the response. RefreshRankingData fills the world and
 * friend lists; RefreshMyRanking stores the player's own entry and compares its win rate with the
 * previous one. The comparison relies on _currentWinRate persisting between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using MiniJSON;
using SimpleJSON;
using UniRx.Async;

public class ArenaRankingManager : Singleton<ArenaRankingManager>
{
    #region Static Fields

    public const int WinRateStatusStay = 0;

    public const int WinRateStatusUp = 1;

    public const int WinRateStatusDown = 2;

    #endregion

    #region Public Data Members

    public List<ArenaRanking> worldRankings;
    public List<ArenaRanking> friendRankings;

    #endregion

    #region Private Data Members

    private User _currentUser;
    private Gamecharacter _currentGc;

    private int _currentGcId;
    private int _currentCharacterId;
    private int _currentLevel;
    /// <summary>
    /// Starting at -1 means the first RefreshMyRanking reports Up for any rate of 0 or more: 0.45 -
    /// (-1) = 1.45 &gt; 0.
    /// </summary>
    private float _currentWinRate = -1;
    private ArenaRanking _myPlayerInfo;
    private int _currentWinRateStatus;
    #endregion
    #region Public Functions

    /// <summary>
    /// Looks the player up in worldRankings by the cached gcId, so RefreshRankingData must have run
    /// first; an unranked player gets a placeholder built from the cached user fields, with rank,
    /// score and win rate all 0.
    /// </summary>
    public ArenaRanking GetSelfRanking()
    {
        var myRank = worldRankings.FirstOrDefault(r => r.playerGcId == _currentGcId);
        if (myRank == null)
        {
            myRank = new ArenaRanking();
            myRank.playerGcId = _currentGcId;
            myRank.characterId = _currentCharacterId;
            myRank.winRate = 0;
            myRank.playerLevel = _currentLevel;
            myRank.totalScore = 0;
            myRank.rank = 0;
            myRank.nickname = _currentUser.nickname;
        }

        return myRank;
    }

    public ArenaRanking GetMyPlayerInfo()
    {
        return _myPlayerInfo;
    }

    public int GetWinRateStatus()
    {
        return _currentWinRateStatus;
    }
    
    public async UniTask RefreshMyRanking()
    {
        PrepareUserInfo();
        var req = APIArenaRanking.GetPlayerRanking(_currentGcId);
        var response = await RequestManager.Instance.DoQueryAsync(req, HTTPMethods.Post);
        ParsePlayerResponse(response);
    }

    public async UniTask RefreshRankingData()
    {
        PrepareUserInfo();
        // Friend ids plus the player's own id go in one request.
        var gcIds = Singleton<FriendsManager>.Instance.Friends().Select(f => f.gcId).ToList();
        gcIds.Add(_currentGcId);
        var req = APIArenaRanking.GetRankings(gcIds, _currentGcId);
        var response = await RequestManager.Instance.DoQueryAsync(req, HTTPMethods.Post);
        ParseRankingResponse(response);
    }
    #endregion

    #region Private Functions

    private void ParseRankingResponse(ServerResponse serverResponse)
    {
        // serverResponse.Data is serialized to a string with MiniJSON and parsed again with
        // SimpleJSON so it can be read by key.
        var data = JSON.Parse(Json.Serialize(serverResponse.Data));
        worldRankings = ParseRankings(data["worldRankings"].AsArray);
        friendRankings = ParseRankings(data["friendRankings"].AsArray);
    }

    private List<ArenaRanking> ParseRankings(JSONArray array)
    {
        var res = new List<ArenaRanking>();
        foreach (JSONNode node in array)
        {
            var ranking = ArenaRanking.ParseArenaRanking(node);
            ranking.isSelf = ranking.playerGcId == _currentGcId;
            res.Add(ranking);
        }

        return res;
    }

    private void ParsePlayerResponse(ServerResponse serverResponse)
    {
        _myPlayerInfo = ArenaRanking.ParseArenaRanking(JSON.Parse(Json.Serialize(serverResponse.Data)));
        // Order matters: the status compares against the previous rate before it is overwritten;
        // swapped, the difference would always be 0 and the status Stay.
        UpdateWinRateStatus(_myPlayerInfo.winRate);
        _currentWinRate = _myPlayerInfo.winRate;
    }

    private void PrepareUserInfo()
    {
        _currentUser = UserManager.Instance.currentUser;
        _currentGc = _currentUser.Gc();
        _currentGcId = _currentGc.id;
        _currentCharacterId = _currentGc.character_id;
        _currentLevel = _currentGc.level;
    }

    private void UpdateWinRateStatus(float newWinRate)
    {
        var diff = newWinRate - _currentWinRate;
        if (diff > 0)
        {
            _currentWinRateStatus = WinRateStatusUp;
        }
        else if (diff < 0)
        {
            _currentWinRateStatus = WinRateStatusDown;
        }
        else
        {
            _currentWinRateStatus = WinRateStatusStay;
        }
    }

    #endregion
}
