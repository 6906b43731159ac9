/// <summary>
/// 排行板群組
/// </summary>
using System;
using System.Collections.Generic;

/// <summary>
/// A leaderboard group holding top entries and entries near the player; GetRanks picks one of the
/// two lists by RankScope.
/// </summary>
public class RankGroup
{
    public enum RankScope
    {
        World,
        Self,
    }

    /// <summary>
    /// Counts the enum's names, so it is currently 2 and follows any scope added later.
    /// </summary>
    public static int rankScopeNum { get { return Enum.GetNames(typeof(RankScope)).Length; } }
    public int groupId { get; set; }
    public string name { get; set; }
    public List<Rank> topRanks { get; set; }
    public List<Rank> nearRanks { get; set; }

    /// <summary>
    /// 取得不同Scope範圍內的排行榜
    /// </summary>
    /// <param name="rankScope"></param>
    /// <returns></returns>
    public List<Rank> GetRanks(RankScope rankScope)
    {        
        switch(rankScope)
        {
            case RankScope.World:
                {
                    return topRanks;
                }
            case RankScope.Self:
                {
                    return nearRanks;
                }
        }
        // Reached only for a value outside the named members, such as a cast integer, in which
        // case callers get null.
        return null;
    }
}
