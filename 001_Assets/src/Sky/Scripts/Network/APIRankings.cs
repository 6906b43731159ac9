/*
 * Builds leaderboard requests for territory, problem solving and contest rankings. Each puts the
 * fetch count and period into the path, by default 50 and "normal". A body is sent only when a
 * group id list is given.
 */
using System.Collections.Generic;
using BestHTTP;

public static class APIRankings
{
    private const int DefaultFetchCount = 50;

    /// <summary>
    /// Period strings go into the path as text, so Territory(10, PeriodWeek) gives
    /// .../territory/10/week_delta.
    /// </summary>
    private const string PeriodWeek = "week_delta";

    private const string PeriodMonth = "month_delta";

    private const string PeriodNormal = "normal";

    private static string Module
    {
        get
        {
            return $"{ServerDef.Host}/api/rankings";
        }
    }

    public static ValderixRequest Territory(int fetchCount = DefaultFetchCount, string period = PeriodNormal, List<int> groupIds = null)
    {
        // Only null skips the body. An empty list still produces a body whose group_ids has no
        // items.
        if (groupIds == null)
        {
            return new ValderixRequest($"{Module}/territory/{fetchCount.ToString()}/{period}");
        }

        var data = new Dictionary<string, object>
        {
            { "group_ids", groupIds }
        };
        return new ValderixRequest($"{Module}/territory/{fetchCount.ToString()}/{period}", data);
    }

    public static ValderixRequest ProblemSolving(int fetchCount = DefaultFetchCount, string period = PeriodNormal, List<int> groupIds = null)
    {
        if (groupIds == null)
        {
            return new ValderixRequest($"{Module}/problem_solving/{fetchCount.ToString()}/{period}");
        }

        var data = new Dictionary<string, object>
        {
            { "group_ids", groupIds }
        };
        return new ValderixRequest($"{Module}/problem_solving/{fetchCount.ToString()}/{period}", data);
    }

    public static ValderixRequest Contest(int fetchCount = DefaultFetchCount, string period = PeriodNormal, List<int> groupIds = null)
    {
        if (groupIds == null)
        {
            // Built by concatenation rather than interpolation, but it yields the same path shape
            // as the other two methods.
            return new ValderixRequest(Module + "/contest/" + fetchCount.ToString() + "/" + period);
        }
        
        var data = new Dictionary<string, object>
        {
            { "group_ids", groupIds }
        };
        return new ValderixRequest(Module + "/contest/" + fetchCount.ToString() + "/" + period, data);
    }
}
