/*
 * Wraps ranking queries as ValderixRequest objects under the realtime API host; each method only
 * packs its arguments into a keyed map.
 */
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
public class APIArenaRanking
{
    private static string Module
    {
        // Read on every access, so the URL follows the current RealtimeApiHost value.
        get { return ServerDef.RealtimeApiHost + "/api/rankings"; }
    }

    public static ValderixRequest GetRankings(List<int> gcIds, int selfGcId)
    {
        Dictionary<string, object> req = new Dictionary<string, object>
        {
            {"gcIds", gcIds}, {"selfGcId", selfGcId}
        };
        return new ValderixRequest(Module, req);
    }

    public static ValderixRequest GetPlayerRanking(int gcId)
    {
        Dictionary<string, object> req = new Dictionary<string, object> {{"gcId", gcId}};
        return new ValderixRequest(Module + "/player_info", req);
    }
}
