/*
 * Builds requests about the player's game character: listing and choosing characters, joining
 * class groups, daily rewards, holiday mode, respawning, gifts and contest results. Two base paths
 * are used, one under /api and one without it, and each method uses one fixed base for its action.
 * Only three methods send a body. The rest carry everything in the path.
 */
using System.Collections.Generic;
using BestHTTP;

public class APIGameCharacter
{
    private static string Module
    {
        get
        {
            return $"{ServerDef.Host}/api/gamecharacters";
        }
    }

    /// <summary>
    /// Uses the same host and resource name as Module but without the /api prefix. The daily reward
    /// fetch, holiday mode, respawn, gift and contest result calls use this base.
    /// </summary>
    private static string ModuleNonApi
    {
        get
        {
            return $"{ServerDef.Host}/gamecharacters";
        }
    }

    public static ValderixRequest GetCharacters()
    {
        return new ValderixRequest($"{Module}/characters");
    }

    public static ValderixRequest ChooseCharacter(string id)
    {
        return new ValderixRequest($"{Module}/choose_character/{id}");
    }

    public static ValderixRequest JoinGroup(string classCode, string seatNumber)
    {
        // Both values go into the path as given, so a class code AB12 and seat 7 give
        // .../join_group/AB12/7.
        return new ValderixRequest($"{Module}/join_group/{classCode}/{seatNumber}");
    }

    public static ValderixRequest GetJoinedGroups()
    {
        return new ValderixRequest($"{Module}/joined_groups");
    }

    public static ValderixRequest DailyRewards()
    {
        return new ValderixRequest($"{Module}/daily_rewards");
    }

    public static ValderixRequest HolidayModeInfo()
    {
        return new ValderixRequest($"{Module}/holiday_mode_info");
    }

    public static ValderixRequest GetDailyRewards()
    {
        return new ValderixRequest($"{ModuleNonApi}/get_daily_reward.json");
    }

    public static ValderixRequest EnableHolidayMode(int gcId)
    {
        var module = $"{ModuleNonApi}/holiday_mode";
        // The character id is sent as a string under "key", the same shape FreeRespawn uses.
        var data = new Dictionary<string, object>
        {
            { "key", gcId.ToString() }
        };
        return new ValderixRequest(module, data);
    }

    public static ValderixRequest FreeRespawn(int gcId)
    {
        var module = $"{ModuleNonApi}/free_respawn";
        var data = new Dictionary<string, object>
        {
            { "key", gcId.ToString() }
        };
        return new ValderixRequest(module, data);
    }

    public static ValderixRequest SendGift(int targetGcId, int monsterId, int quantity)
    {
        var module = $"{ModuleNonApi}/send_gift";
        var data = new Dictionary<string, object>
        {
            { "target", targetGcId.ToString() },
            { "quantity", quantity.ToString() },
            { "mid", monsterId.ToString() }
        };
        return new ValderixRequest(module, data);
    }

    public static ValderixRequest GetContestResult()
    {
        return new ValderixRequest($"{ModuleNonApi}/on_forever_locked");
    }
}
