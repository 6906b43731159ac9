/*
 * Keeps three name-keyed tables of ranking groups, one each for territory, answer and contest
 * rankings, and fills them from server requests. RefreshRankings first loads the joined groups
 * into all three tables. It then either replaces them with world rankings (when there are no
 * groups or the course is a contest) or fetches the first group's rank lists. SelectRankGroup
 * switches CurrentRankGroupName and fetches lists only when some table still lacks them. Every
 * insert goes through RegisterRankGroup, which shortens names at the first '-' and can mark a
 * group as current, so a refresh must finish before the getters can find a group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using DirtyWords.Extensions.Custom;
using UniRx.Async;
using UnityEngine;
using Object = UnityEngine.Object;

public class RankingDataManager : MonoBehaviour
{
    public enum RankType
    {
        Territory,
        Answer,
        Contest
    }

    /// <summary>
    /// RefreshRankings compares an exception's message against this exact text to detect the
    /// contest-viewer case.
    /// </summary>
    public const string ContestViewerErrorMsg = "no rankings for contest viewer";

    /// <summary>
    /// Counts the enum's names, so it is 3 for Territory, Answer and Contest.
    /// </summary>
    public static int RankTypeNum => Enum.GetNames(typeof(RankType)).Length;
    /// <summary>
    /// Set by RegisterRankGroup or SelectRankGroup, and null until the first refresh registers a
    /// group.
    /// </summary>
    public string CurrentRankGroupName { get; private set; }
    public bool IsContestViewer { get; private set; }

    /// <summary>
    /// Group ids in the order of the joined-groups response; RefreshRankings only uses the first.
    /// </summary>
    private List<int> _groups = new List<int>();
    /// <summary>
    /// Keys are group names cut at the first '-' or given a numbered suffix on a clash. After
    /// RefreshRankingGroups, the same keys exist in all three tables.
    /// </summary>
    private Dictionary<string, RankGroup> _territoryRankGroups = new Dictionary<string, RankGroup>();
    private Dictionary<string, RankGroup> _answerRankGroups = new Dictionary<string, RankGroup>();
    private Dictionary<string, RankGroup> _contestRankGroups = new Dictionary<string, RankGroup>();
    
    /// <summary>
    /// Passing true reads the territory table and false reads the answer table. It returns null
    /// when the name is absent, and TryGetValue throws if CurrentRankGroupName is still null.
    /// </summary>
    public RankGroup GetCurrentRankGroup(bool isTerritory)
    {
        RankGroup rankGroup;
        if (isTerritory)
            _territoryRankGroups.TryGetValue(CurrentRankGroupName, out rankGroup);
        else
            _answerRankGroups.TryGetValue(CurrentRankGroupName, out rankGroup);
        return rankGroup;
    }
    
    public IEnumerable<string> GetRankGroupsNameList()
    {
        // ToList copies the keys, so a later ClearRankGroups does not change the returned
        // sequence.
        return _territoryRankGroups.Keys.ToList();
    }

    public async UniTask SelectRankGroup(string rankGroupName)
    {
        // A name missing from any table is ignored silently, and the current name stays as it was.
        if (!_territoryRankGroups.ContainsKey(rankGroupName)
            || !_answerRankGroups.ContainsKey(rankGroupName)
            || !_contestRankGroups.ContainsKey(rankGroupName)) return;
        
        CurrentRankGroupName = rankGroupName;

        // The network is skipped when every table already holds both rank lists for this group.
        if (HasRankGroupData(rankGroupName, _territoryRankGroups)
            && HasRankGroupData(rankGroupName, _answerRankGroups)
            && HasRankGroupData(rankGroupName, _contestRankGroups)) return;

        // The id comes from the territory entry, and only entries built by
        // ParseRankingGroupResponse have groupId assigned here.
        _territoryRankGroups.TryGetValue(rankGroupName, out var rankGroup);
        if (rankGroup != null)
        {
            await RefreshAllRankingByGroupId(rankGroup.groupId);
        }
    }

    public async UniTask RefreshRankings()
    {
        // Reset on every refresh, so it only reflects the latest attempt.
        IsContestViewer = false;
        try
        {
            await RefreshRankingGroups();

            // With no joined groups or on a contest course, world rankings replace the group
            // tables.
            if (_groups.Count == 0 || CourseManager.Instance.CurrentCourse.IsContest)
            {
                await RefreshWorldRankings();
                return;
            }

            await RefreshAllRankingByGroupId(_groups[0]);
        }
        catch (Exception e)
        {
            // Only this exact message is swallowed. Any other exception is rethrown with its stack
            // trace, and the tables may be left cleared or partly filled.
            if (e.Message == ContestViewerErrorMsg)
            {
                IsContestViewer = true;
            }
            else
            {
                throw;
            }
        }
    }

    public RankGroup GetCurrentRankGroup(RankType rankType)
    {
        RankGroup rankGroup = null;
        switch (rankType)
        {
            case RankType.Territory:
                _territoryRankGroups.TryGetValue(CurrentRankGroupName, out rankGroup);
                break;
            case RankType.Answer:
                _answerRankGroups.TryGetValue(CurrentRankGroupName, out rankGroup);
                break;
            case RankType.Contest:
                _contestRankGroups.TryGetValue(CurrentRankGroupName, out rankGroup);
                break;
        }

        return rankGroup;
    }

    public int GetCurrentGcRank(RankType rankType)
    {
        try
        {
            if (CourseManager.Instance.CurrentCourse == null)
                throw new Exception("Current Course is null");

            var rankGroups = new Dictionary<string, RankGroup>();

            // A contest course overrides rankType. RankType.Contest on a non-contest course reads
            // the answer table.
            if (CourseManager.Instance.CurrentCourse.IsContest)
            {
                rankGroups = _contestRankGroups;
            }
            else if(rankType == RankType.Territory)
            {
                rankGroups = _territoryRankGroups;
            }
            else
            {
                rankGroups = _answerRankGroups;
            }

            // An empty table throws into the catch below, which logs and returns 0.
            if (rankGroups.Count <= 0)
                throw new Exception("Rank Group is null");

            // Takes the first key in dictionary enumeration, not CurrentRankGroupName.
            var firstKey = rankGroups.Keys.FirstOrDefault();
            if (firstKey == null)
                return 0;
            var rank = rankGroups[firstKey].nearRanks
                .FirstOrDefault(r => r.gcId == UserManager.Instance.CurrentGc().id);
            // Returns 0 when the current character is not among the near ranks.
            return rank?.rank ?? 0;
        }
        catch (Exception e)
        {
            Debug.LogError("Get Current Gc Rank:"+e.Message);
            return 0;
        }
    }

    private async UniTask RefreshWorldRankings()
    {
        // This discards the groups that RefreshRankingGroups just loaded.
        ClearRankGroups();
        // The three requests run concurrently. Each parse sets CurrentRankGroupName to its own
        // first entry, so the response that finishes last decides the value.
        await UniTask.WhenAll(RefreshTerritoryRanking(), RefreshAnswerRanking(), RefreshContestRanking());
    }

    private async UniTask RefreshRankingGroups()
    {
        ClearRankGroups();

        var request = APIGameCharacter.GetJoinedGroups();
        var response = await RequestManager.Instance.DoQueryAsync(request, HTTPMethods.Post);

        UpdateGroups(response);

        // The same response is parsed three times, giving separate RankGroup objects under
        // identical keys, which SelectRankGroup's all-tables check relies on.
        ParseRankingGroupResponse(response, _territoryRankGroups);
        ParseRankingGroupResponse(response, _answerRankGroups);
        ParseRankingGroupResponse(response, _contestRankGroups);
    }

    private async UniTask RefreshTerritoryRanking()
    {
        var request = APIRankings.Territory(50, "normal", null);
        var response = await RequestManager.Instance.DoGetQueryAsync(request);
        ParseRankingResponse(response, _territoryRankGroups);
    }

    private async UniTask RefreshAnswerRanking()
    {
        var request = APIRankings.ProblemSolving(50, "normal", null);
        var response = await RequestManager.Instance.DoGetQueryAsync(request);
        ParseRankingResponse(response, _answerRankGroups);
    }

    private async UniTask RefreshContestRanking()
    {
        var request = APIRankings.Contest(50, "normal", null);
        var response = await RequestManager.Instance.DoGetQueryAsync(request);
        ParseRankingResponse(response, _contestRankGroups);
    }

    private async UniTask RefreshAllRankingByGroupId(int groupId)
    {
        await UniTask.WhenAll(
            RefreshRankingByGroupId(RankType.Territory, groupId),
            RefreshRankingByGroupId(RankType.Answer, groupId),
            RefreshRankingByGroupId(RankType.Contest, groupId));
    }

    /// <summary>
    /// Pairs each rank type with its request and target table; the request is filtered to the
    /// single group id.
    /// </summary>
    private async UniTask RefreshRankingByGroupId(RankType rankType, int groupId)
    {
        ValderixRequest request = null;
        Dictionary<string, RankGroup> rankGroups = null;
        switch (rankType)
        {
            case RankType.Territory:
                request = APIRankings.Territory(50, "normal", new List<int> { groupId });
                rankGroups = _territoryRankGroups;
                break;
            case RankType.Answer:
                request = APIRankings.ProblemSolving(50, "normal", new List<int> { groupId });
                rankGroups = _answerRankGroups;
                break;
            case RankType.Contest:
                request = APIRankings.Contest(50, "normal", new List<int> { groupId });
                rankGroups = _contestRankGroups;
                break;
        }

        // Reached only for an enum value outside the three cases, for example a cast integer.
        if (request == null) return;

        var response = await RequestManager.Instance.DoGetQueryAsync(request);
        ParseRankingGroupContentResponse(response, rankGroups);
    }

    private void ParseRankingGroupResponse(ServerResponse response, Dictionary<string, RankGroup> rankGroups)
    {
        var responseData = response.GetListJsonData();
        for (var i = 0; i < responseData.Count; i++)
        {
            var data = (Dictionary<string, object>) responseData[i];
            var rankGroup = new RankGroup
            {
                groupId = Convert.ToInt32(data["id"]),
                name = data["name"].ToString()
            };
            // Only the first group of the response becomes current.
            var isSetAsCurrent = i == 0;
            RegisterRankGroup(rankGroups, rankGroup, isSetAsCurrent);
        }
    }

    private void ParseRankingGroupContentResponse(ServerResponse response, Dictionary<string, RankGroup> rankGroups)
    {
        var responseData = response.GetListJsonData();
        foreach (Dictionary<string, object> rankGroupData in responseData)
        {
            // Uses the same key rule as RegisterRankGroup, so a server name "Class-A" finds the
            // entry stored under "Class".
            var rankGroupName = GetRankGroupKey(rankGroupData["name"].ToString());
            if (rankGroups.TryGetValue(rankGroupName, out var rankGroup))
            {
                UpdateRankGroup(rankGroupData, rankGroup);
            }
            else
            {
                rankGroup = new RankGroup
                {
                    name = rankGroupData["name"].ToString(),
                };
                rankGroup = UpdateRankGroup(rankGroupData, rankGroup);
                // Each unknown name is added and made current, so when several are new, the last
                // one wins.
                RegisterRankGroup(rankGroups, rankGroup, true);
            }
        }
    }

    private static bool HasRankGroupData(string rankGroupName, Dictionary<string, RankGroup> rankGroups)
    {
        // True only when the group exists and both of its rank lists are non-null.
        return rankGroups.TryGetValue(rankGroupName, out var rankGroup) && rankGroup.topRanks != null && rankGroup.nearRanks != null;
    }

    private void UpdateGroups(ServerResponse response)
    {
        // Cleared first so the ids come only from this response.
        _groups.Clear();
        var responseData = response.GetListJsonData();
        foreach (Dictionary<string, object> data in responseData)
        {
            _groups.Add(Convert.ToInt32(data["id"]));
        }
    }

    private void ParseRankingResponse(ServerResponse response, Dictionary<string, RankGroup> rankGroups)
    {
        var responseData = response.GetListJsonData();
        for (var i = 0; i < responseData.Count; i++)
        {
            var rankGroup = CreateRankGroup(responseData[i] as Dictionary<string, object>);
            var isSetAsCurrent = i == 0;
            RegisterRankGroup(rankGroups, rankGroup, isSetAsCurrent);
        }
    }

    private void ClearRankGroups()
    {
        _territoryRankGroups.Clear();
        _answerRankGroups.Clear();
        _contestRankGroups.Clear();
    }

    private static RankGroup CreateRankGroup(Dictionary<string, object> rankGroupData)
    {
        var rankGroup = new RankGroup
        {
            name = rankGroupData["name"].ToString(),
            topRanks = new List<Rank>(),
            nearRanks = new List<Rank>()
        };

        // These keys must exist and hold lists; otherwise the indexer or the cast throws and the
        // whole parse fails.
        var topRanks = (List<object>) rankGroupData["topten"];
        var nearRanks = (List<object>) rankGroupData["near"];

        foreach (var rankData in topRanks)
        {
            rankGroup.topRanks.Add(CreateRank((Dictionary<string, object>) rankData));
        }

        foreach (var rankData in nearRanks)
        {
            rankGroup.nearRanks.Add(CreateRank((Dictionary<string, object>) rankData));
        }

        return rankGroup;
    }

    private static RankGroup UpdateRankGroup(Dictionary<string, object> rankGroupData, RankGroup rankGroup)
    {
        // Fresh lists replace the old ones, while other fields such as groupId are kept.
        rankGroup.topRanks = new List<Rank>();
        rankGroup.nearRanks = new List<Rank>();

        var topRanks = (List<object>) rankGroupData["topten"];
        var nearRanks = (List<object>) rankGroupData["near"];

        foreach (var rankData in topRanks)
        {
            rankGroup.topRanks.Add(CreateRank((Dictionary<string, object>) rankData));
        }

        foreach (var rankData in nearRanks)
        {
            rankGroup.nearRanks.Add(CreateRank((Dictionary<string, object>) rankData));
        }

        return rankGroup;
    }

    private static Rank CreateRank(Dictionary<string, object> rankData)
    {
        var rank = new Rank
        {
            gcId = Convert.ToInt32(rankData.ContainsKey("gamecharacter_id")
                ? rankData["gamecharacter_id"]
                : rankData["reference_id"]),
            number = Convert.ToInt32(rankData["number"]),
            rank = Convert.ToInt32(rankData["rank"])
        };
        // A null nickname keeps the default value; any other nickname passes through the word
        // filter.
        rank.nickname =
            rankData["nickname"] == null ? rank.nickname : rankData["nickname"].ToString().SanitizeDirtyWordsWithLovePaGamO();

        return rank;
    }

    private void RegisterRankGroup(Dictionary<string, RankGroup> rankGroups, RankGroup rankGroup, bool isSetAsCurrent = false)
    {
        // For example, a second "Class-B" gets key "Class", which is taken. It then tries "Class-B
        // (1)", then "Class-B (2)", because the suffix uses the full name.
        var key = GetRankGroupKey(rankGroup.name);
        var i = 1;
        while (rankGroups.ContainsKey(key))
        {
            key = rankGroup.name + " (" + i + ")";
            i++;
        }

        // The name is rewritten to the key, so later lookups by name hit the table.
        rankGroup.name = key;
        if (isSetAsCurrent) CurrentRankGroupName = rankGroup.name;
        rankGroups.Add(rankGroup.name, rankGroup);
    }

    private static string GetRankGroupKey(string rankGroupName)
    {
        // A name without '-' is returned whole, while "-X" yields an empty key.
        return rankGroupName.Split('-')[0];
    }
}
