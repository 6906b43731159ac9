/*
 * Builds mission requests against two bases. /mission serves the list and finishing, and
 * /api/missions serves starting, quitting and updating the check time. Starting and quitting carry
 * the mission id in the path, while finishing sends it in the body as "mid".
 */
using System.Collections.Generic;
using BestHTTP;

public class APIMissions
{
    private static string Module
    {
        get
        {
            return $"{ServerDef.Host}/mission";
        }
    }

    private static string ModuleApiBase
    {
        get
        {
            return $"{ServerDef.Host}/api/missions";
        }
    }

    public static ValderixRequest MissionList()
    {
        return new ValderixRequest($"{Module}");
    }

    public static ValderixRequest StartMission(int missionId)
    {
        var module = $"{ModuleApiBase}/start_mission/{missionId.ToString()}";
        return new ValderixRequest(module);
    }

    public static ValderixRequest PauseMission(int missionId)
    {
        return new ValderixRequest($"{ModuleApiBase}/quit_mission/{missionId.ToString()}");
    }

    public static ValderixRequest CompleteMission(int missionId)
    {
        var module = $"{Module}/finish_mission";
        var data = new Dictionary<string, object>
        {
            { "mid", missionId.ToString() }
        };
        // Only this call in the file passes the further arguments 10 and 3.
        return new ValderixRequest(module, data, true, 10, 3);
    }

    public static ValderixRequest UpdateCheckTime()
    {
        return new ValderixRequest($"{ModuleApiBase}/update_check_time");
    }
}
