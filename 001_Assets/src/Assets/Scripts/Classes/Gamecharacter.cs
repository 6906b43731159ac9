/*
 * Models a player's in-game character state, parsed from server JSON, together with a list of
 * backpack items. FromJson builds the object and turns nullable identifiers into -1; HasCharacter,
 * LeaveRoom and ResetCharacter treat -1 as "none". Backpack reads go through GetBackpackItems,
 * which hides items with a zero count, while lookups by monster id see the full list.
 * UpdateBackpackItems replaces the list and reorders it so view props come first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using MiniJSON;
using UniRx.Async;


public class Gamecharacter
{
    public int id { get; set; }
    public int user_id { get; set; }
    public int course_id { get; set; }
    public int question_source { get; set; }
    public int exp { get; set; }
    public int level { get; set; }
    public int daily_reward_progress { get; set; }
    public int dead_times { get; set; }
    public int hexagon_occupation { get; set; }
    public int problem_solving { get; set; }
    public int q_point { get; set; }
    public int sent_msg_count { get; set; }
    public float previousQuota { get; set; }
    public float quota { get; set; }
    public float quota_maximum { get; set; }
    public long money { get; set; }
    public bool in_holiday_mode { get; set; }
    public string doing_question_sets { get; set; }
    public string partner_info { get; set; }
    public int character_id { get; set; }
    public int cell_id { get; set; }
    public int room_id { get; set; }
    public int current_group_id { get; set; }
    public int novice_protection { get; set; }
    public int left_gift_quota { get; set; }
    public bool is_friend { get; set; }
    public string hexagon_occupation_rank { get; set; }
    public string problem_solving_rank { get; set; }
    public int currentQuestionSource { get; set; }
    public bool isInvited { get; set; }

    public List<BackpackItem> backpackItems = new List<BackpackItem>();

    /// <summary>
    /// Every key read here must exist in jsonData, because the dictionary indexer throws on a
    /// missing key. previousQuota, quota_maximum, partner_info and both rank strings are not set
    /// here and keep their defaults.
    /// </summary>
    public static Gamecharacter FromJson(Dictionary<string, object> jsonData)
    {
        // A JSON null for character_id, cell_id, room_id, current_group_id or novice_protection
        // becomes -1. in_holiday_mode is parsed from its lowercased text, so both a boolean True
        // and the string "true" give true. doing_question_sets keeps the JSON encoding of the
        // value's string form.
        return new Gamecharacter
        {
            id = Convert.ToInt32(jsonData["id"]),
            user_id = Convert.ToInt32(jsonData["user_id"]),
            course_id = Convert.ToInt32(jsonData["course_id"]),
            question_source = Convert.ToInt32(jsonData["question_source"]),
            exp = Convert.ToInt32(jsonData["exp"]),
            level = Convert.ToInt32(jsonData["level"]),
            daily_reward_progress = Convert.ToInt32(jsonData["daily_reward_progress"]),
            dead_times = Convert.ToInt32(jsonData["dead_times"]),
            hexagon_occupation = Convert.ToInt32(jsonData["hexagon_occupation"]),
            problem_solving = Convert.ToInt32(jsonData["problem_solving"]),
            q_point = Convert.ToInt32(jsonData["q_point"]),
            sent_msg_count = Convert.ToInt32(jsonData["sent_msg_count"]),
            quota = Convert.ToSingle(jsonData["quota"]),
            money = Convert.ToInt64(jsonData["money"]),

            character_id = jsonData["character_id"] != null ? Convert.ToInt32(jsonData["character_id"]) : -1,
            cell_id = jsonData["cell_id"] != null ? Convert.ToInt32(jsonData["cell_id"]) : -1,
            room_id = jsonData["room_id"] != null ? Convert.ToInt32(jsonData["room_id"]) : -1,
            current_group_id = jsonData["current_group_id"] != null ? Convert.ToInt32(jsonData["current_group_id"]) : -1,
            novice_protection = jsonData["novice_protection"] != null ? Convert.ToInt32(jsonData["novice_protection"]) : -1,
            in_holiday_mode = Convert.ToBoolean(jsonData["in_holiday_mode"].ToString().ToLower()),
            doing_question_sets = Json.Serialize(jsonData["doing_question_sets"]
                .ToString())
        };
    }

    /// <summary>
    /// Parses partner_info again on every read and keeps only the name; a null or empty
    /// partner_info gives null.
    /// </summary>
    public Partner Partner
    {
        get
        {
            if (string.IsNullOrEmpty(partner_info)) return null;

            var dict = (Dictionary<string, object>) Json.Deserialize(partner_info);
            return new Partner
            {
                Name = dict["name"].ToString()
            };
        }
    }

    public bool HasPartner => Partner != null;

    /// <summary>
    /// Posts the chosen type to the server and stores the returned pet_info, re-serialized, in
    /// partner_info, so the Partner property reflects it on its next read.
    /// </summary>
    public async UniTask SelectPartner(Partner.Type type)
    {
        var request = APIPartner.SelectPartner(EnumDescExtension.GetEnumDataList(type, 0));
        var result = await Singleton<RequestManager>.Instance.DoQueryAsync(request, BestHTTP.HTTPMethods.Post);

        var jsonData = result.GetJsonData();
        partner_info = Json.Serialize(jsonData["pet_info"]);
    }

    /// <summary>
    /// Filters the visible items (count above zero) by the PropsManager kind set for the tab name.
    /// "All" returns them unfiltered, and any unrecognized name returns an empty list.
    /// </summary>
    public List<BackpackItem> GetBackpackItemsByKind(string kind)
    {
        var items = GetBackpackItems();
        switch (kind)
        {
            case "All":
                return items;
            case "Monster":
                return items.Where(b => PropsManager.KindsInMonster.Contains(b.monster.kind)).ToList();
            case "Terrain":
                return items.Where(b => PropsManager.KindsInTerrain.Contains(b.monster.kind)).ToList();
            case "Prop":
                return items.Where(b => PropsManager.KindsInProp.Contains(b.monster.kind)).ToList();
            case "Material":
                return items.Where(b => PropsManager.KindsInForge.Contains(b.monster.kind)).ToList();
            default:
                return new List<BackpackItem>();
        }
    }

    public void LeaveRoom()
    {
        room_id = -1;
    }

    public void ResetCharacter()
    {
        character_id = -1;
    }

    /// <summary>
    /// An unknown monsterId adds no entry; the number passed is dropped and only the map refresh
    /// runs.
    /// </summary>
    public async UniTask SetBackpackItemQuantity(int monsterId, int number)
    {
        var item = backpackItems.FirstOrDefault(b => b.monsterId == monsterId);
        if (item == null)
            await Singleton<MapManager>.Instance.ForceRefreshMap(); // refresh for fetching correct prop
        else
            item.countInBag = number;
    }

    /// <summary>
    /// Takes the list held by backpackItemAttr, and SortBackpackItems then replaces it with a newly
    /// built, reordered list.
    /// </summary>
    public void UpdateBackpackItems(BackpackItemAttr backpackItemAttr)
    {
        backpackItems.Clear();
        backpackItems = backpackItemAttr.backpackItems;
        SortBackpackItems();
    }

    /// <summary>
    /// Both "?" and a null or empty rank show the localized no-ranking text.
    /// </summary>
    public string GetHexagonRank()
    {
        return hexagon_occupation_rank == "?" || string.IsNullOrEmpty(hexagon_occupation_rank)
            ? ScriptLocalization.Get("Map/UserInfo/NoRankingData")
            : hexagon_occupation_rank;
    }

    public string GetQuestionRank()
    {
        return problem_solving_rank == "?" || string.IsNullOrEmpty(problem_solving_rank)
            ? ScriptLocalization.Get("Map/UserInfo/NoRankingData")
            : problem_solving_rank;
    }

    public BackpackItem FindBackpackItemByMonsterId(int mid)
    {
        return backpackItems.FirstOrDefault(b => b.monsterId == mid);
    }

    public List<BackpackItem> GetBackpackItems()
    {
        return backpackItems.Where(i => i.countInBag > 0).ToList();
    }

    /// <summary>
    /// Records the old quota, then adds the value and caps the result at quota_maximum. With quota
    /// 8, maximum 10 and value 5, quota becomes 10 and previousQuota is 8. Negative values have no
    /// lower floor.
    /// </summary>
    public void AddQuota(float value)
    {
        previousQuota = quota;
        quota += value;
        if (quota > quota_maximum)
            quota = quota_maximum;
    }

    public bool HasCharacter => character_id != -1;

    public bool IsNoviceProtected //Detects if the gc has the novice protection buff
    {
        get
        {
            // Needs a set value (not -1) whose converted time is still later than the local
            // current time.
            return (novice_protection != -1) && CommonUtil.ConvertToDateTimeFromDouble(novice_protection) > DateTime.Now;
        }
    }

    /// <summary>
    /// Returns null when character_id is -1; otherwise the lookup goes to CharacterManager.
    /// </summary>
    public Character Character()
    {
        return HasCharacter ? Singleton<CharacterManager>.Instance.GetCharacterById(character_id) : null;
    }

    public int GetItemCountInBag(int monsterId)
    {
        var item = backpackItems.FirstOrDefault(b => b.monsterId == monsterId);

        return item == null ? 0 : item.countInBag;
    }

    /// <summary>
    /// Puts items of kind view_prop first and keeps each group's order. Items whose monster is null
    /// are not kept, and Union drops repeated references.
    /// </summary>
    private void SortBackpackItems()
    {
        var propBackpackItems = backpackItems.Where(item => item.monster != null && item.monster.kind == "view_prop");
        var nonPropBackpackItems = backpackItems.Where(item => item.monster != null && item.monster.kind != "view_prop");
        backpackItems = propBackpackItems.Union(nonPropBackpackItems).ToList();
    }
}
