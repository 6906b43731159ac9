/*
 * Builds the map requests (terrain, monsters, settings, hexagon blocks, a single hexagon's
 * details, quiz and contest data) and parses one reply into HexagonInfoResponse. Three bases are
 * in use: /api/map, /api/v2/map for hexagon details, and /map for the contest calls.
 * HexagonInfoResponse and its nested MonsterResponse copy each field of a decoded JSON dictionary
 * into a read-only property, so every key they read must be present.
 */
using System.Collections.Generic;
using System.Linq;
using BestHTTP;

public static class APIMap
{
    public class HexagonInfoResponse
    {
        private const string Infinity = "Infinity";

        public class MonsterResponse
        {
            public int Id { get; }
            public int HmId { get; }
            public string Url { get; }
            public string Name { get; }
            public int Level { get; }

            public MonsterResponse(IReadOnlyDictionary<string, object> responseData)
            {
                // Each key is read through the indexer, so a missing key throws
                // KeyNotFoundException.
                Id = System.Convert.ToInt32(responseData["id"]);
                HmId = System.Convert.ToInt32(responseData["hm_id"]);
                Url = responseData["url"].ToString();
                Name = responseData["name"].ToString();
                Level = System.Convert.ToInt32(responseData["level"]);
            }
        }

        public int MapExp { get; }
        public int CurrentExp { get; }
        public int MaxHp { get; }
        public int CurrentHp { get; }
        public int Level { get; }
        public bool IsWild { get; }
        public int OwnerId { get; }
        public int OwnerGcId { get; }
        public string OwnerNickname { get; }
        public string CantFightStatus { get; }
        public string CantTrainStatus { get; }
        public string TeamName { get; }
        public IReadOnlyList<MonsterResponse> Monsters { get; }

        public HexagonInfoResponse(IReadOnlyDictionary<string, object> responseData)
        {
            // max_exp is compared as text first, because "Infinity" cannot be parsed by
            // Convert.ToInt32. That value becomes int.MaxValue, so it still compares as a number;
            // any other value, such as 1200, is converted to 1200. The result is stored in MapExp.
            MapExp = responseData["max_exp"].ToString() == Infinity
                ? int.MaxValue
                : System.Convert.ToInt32(responseData["max_exp"]);
            CurrentExp = System.Convert.ToInt32(responseData["current_exp"]);
            MaxHp = System.Convert.ToInt32(responseData["max_hp"]);
            CurrentHp = System.Convert.ToInt32(responseData["current_hp"]);
            Level = System.Convert.ToInt32(responseData["level"]);
            // Convert.ToInt32 and Convert.ToBoolean turn null into 0 or false instead of throwing,
            // so a null owner reads as id 0.
            IsWild = System.Convert.ToBoolean(responseData["is_wild"]);
            OwnerId = System.Convert.ToInt32(responseData["owner_id"]);
            OwnerGcId = System.Convert.ToInt32(responseData["owner_gc_id"]);
            // The nickname and team name fall back to an empty string on null, while the two
            // status fields below stay null.
            OwnerNickname =
                responseData["owner_nickname"] == null ? string.Empty : responseData["owner_nickname"].ToString();
            TeamName = responseData["team_name"] == null ? string.Empty : responseData["team_name"].ToString();
            CantFightStatus = responseData["cant_fight_status"]?.ToString();
            CantTrainStatus = responseData["cant_train_status"]?.ToString();
            // monster_list must be a List<object> of Dictionary<string, object> items, and a null
            // list or any other type throws. Each item becomes a MonsterResponse, and the result
            // is fixed as an array.
            Monsters = ((List<object>) responseData["monster_list"]).Select(monsterResponse =>
                    new MonsterResponse((Dictionary<string, object>) monsterResponse))
                .ToArray();
        }
    }

    private static string Module
    {
        get
        {
            return $"{ServerDef.Host}/api/map";
        }
    }

    private static string ModuleV2
    {
        get
        {
            return $"{ServerDef.Host}/api/v2/map";
        }
    }

    private static string WebModule
    {
        get
        {
            return $"{ServerDef.Host}/map";
        }
    }

    public static ValderixRequest TerrainData()
    {
        return new ValderixRequest($"{Module}/terrains");
    }

    public static ValderixRequest MonsterData()
    {
        return new ValderixRequest($"{Module}/monsters");
    }

    public static ValderixRequest MapSetting()
    {
        return new ValderixRequest($"{Module}/settings");
    }

    /// <summary>
    /// Sends several column ranges in one request. Each entry maps a column x to an int[] whose
    /// first two items are y1 and y2, so an array shorter than two throws IndexOutOfRangeException.
    /// </summary>
    public static ValderixRequest HexagonsData(Dictionary<int, int[]> colArray)
    {
        var requestData = new Dictionary<string, object>
        {
            {
                "col_array",
                colArray.Select((col, index) =>
                {
                    // The key is the entry's position in the dictionary's enumeration, not its x.
                    // For example, {3: [5, 9]} as the first entry becomes "0": {x: "3", y1: "5",
                    // y2: "9"}.
                    var key = $"{index}";
                    var value = new Dictionary<string, object>()
                    {
                        {"x", col.Key.ToString()},
                        {"y1", col.Value[0].ToString()},
                        {"y2", col.Value[1].ToString()},
                    };

                    return new KeyValuePair<string, object>(key, value);
                }).ToDictionary(pair => pair.Key, pair => pair.Value)
            }
        };

        return new ValderixRequest($"{Module}/hexagons?version2=true", requestData);
    }

    public static ValderixRequest HexagonInfo(HexCoord hexCoord)
    {
        var data = new Dictionary<string, object>
        {
            {"x", (int) hexCoord.x},
            {"y", (int) hexCoord.y}
        };

        // Goes to the v2 base with 5 as a further argument, and sends x and y as ints rather than
        // strings.
        return new ValderixRequest($"{ModuleV2}/hexagon_info", data, true, 5);
    }

    public static ValderixRequest RefreshHexagon(HexCoord hexCoord)
    {
        // Uses hexCoord's hx and hy, not the x and y that HexagonInfo sends; each is cast to int
        // and put into the path.
        var module = $"{Module}/hexagon/{((int) hexCoord.hx).ToString()}/{((int) hexCoord.hy).ToString()}?version2=true";
        return new ValderixRequest(module);
    }

    public static ValderixRequest PreQuiz()
    {
        return new ValderixRequest($"{Module}/pre_quiz");
    }

    public static ValderixRequest Refresh()
    {
        return new ValderixRequest($"{Module}/refresh?version2=true");
    }

    public static ValderixRequest GetContestInfo()
    {
        var data = new Dictionary<string, object>
        {
            {"personal", "true"},
            {"top_ten", "true"}
        };
        return new ValderixRequest($"{WebModule}/get_contest_info", data);
    }

    public static ValderixRequest GetContestRank()
    {
        return new ValderixRequest($"{WebModule}/rankings/1?all=true");
    }
}
