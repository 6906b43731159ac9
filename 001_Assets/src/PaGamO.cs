/*
 * Holds client-side models for terrain, messages, partner dialogue, monster props, recipes and
 * quiz answers. Terrain.Refresh awaits a server query and hands the parsed rows to a map
 * repository. Each message subclass is built through NewFromJson, which passes the JSON dictionary
 * to its overridden RestoreFromJson and fills in placeholder parameters. PartnerDialogue turns
 * script markup into a speaker title and rich-text dialogue, using a static names map that
 * ParseNames must fill before any dialogue is built. AnswerHistory keeps reading and exam answers
 * in memory and writes them out as hand-built JSON strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Valderix.Messages;
using BestHTTP;
using I2.Loc;
using UniRx.Async;
using UnityEngine;

public class Terrain {
    public const string TerrainKindWild = "wild";
    public const string TerrainNameOcean = "ocean";

    public int id { get; set; }
    public string kind { get; set; }
    public string name { get; set; }
    public int tier { get; set; }
    public int max_hp { get; set; }
    public bool can_place_monster { get; set; }

    /// <summary>
    /// Slashes become underscores, so a name "a/b" gives "a_b"; a null name throws here.
    /// </summary>
    public string terrainName {
        get { return name.Replace('/', '_'); }
    }

    /// <summary>
    /// Joins kind and name with an underscore, e.g. kind "wild" and name "ocean" give "wild_ocean";
    /// if either one is the empty string the key is empty.
    /// </summary>
    public string key {
        get {
            if (kind != "" && name != "") {
                string terrainKey = String.Format("{0}_{1}", kind, name);
                return terrainKey;
            } else {
                return "";
            }
        }
    }

    /// <summary>
    /// The response is parsed only after the awaited POST finishes, so the repository is never
    /// written with partial data.
    /// </summary>
    public static async UniTask Refresh() {
        ServerResponse response = await Singleton<RequestManager>.Instance.DoQueryAsync(APIMap.TerrainData(), HTTPMethods.Post);
        AfterGetTerrainData(response);
    }

    /// <summary>
    /// Each list item must be a dictionary holding id, name, kind, max_hp, can_place_monster and
    /// tier; a missing key throws KeyNotFoundException, and a non-dictionary item throws
    /// InvalidCastException, so no terrain from that response is saved.
    /// </summary>
    static void AfterGetTerrainData(ServerResponse response) {
        List<object> terrainList = response.GetListJsonData();
        List<Terrain> terrains = new List<Terrain>();
        foreach (object item in terrainList) {
            Terrain t = new Terrain();
            Dictionary<string, object> json = (Dictionary<string, object>)item;
            t.id = Convert.ToInt32(json["id"]);
            t.name = json["name"].ToString();
            t.kind = json["kind"].ToString();
            t.max_hp = Convert.ToInt32(json["max_hp"]);
            t.can_place_monster = Convert.ToBoolean(json["can_place_monster"]);
            t.tier = Convert.ToInt32(json["tier"]);
            terrains.Add(t);
        }
        // A new repository instance is created on every refresh, and the whole list goes to it in
        // one SaveTerrains call.
        var terrainRepo = new Controllers.Maps.MapRepository();
        terrainRepo.SaveTerrains(terrains);
    }
}
public class GroupMessage : Message {
    public const string ServerClassName = "Message";

    public static GroupMessage NewFromJson(object data) {
        GroupMessage message = new GroupMessage();
        message.RestoreFromJson(data as Dictionary<string, object>);
        return message;
    }

    /// <summary>
    /// NewFromJson does not set this, so a message built there keeps -1.
    /// </summary>
    public int groupId = -1;
}

/// <summary>
/// Keeps only a translation key made from the content, e.g. content "hi" gives
/// "private_msgs.MSGS.hi", and the Message property looks up the text again on every read, so it
/// follows the current translation table.
/// </summary>
public class PoolMessage {
    public const string MsgTypeMap = "map";
    public const string MsgTypeFriend = "friend";
    private const string KeyPrefixPrivateMsg = "private_msgs.MSGS.";

    private readonly string _key;
    public int Id { get; }
    public string Message { get { return GetMessageFromKey(); } }
    public string Type { get; }

    public PoolMessage(int id, string content, string type) {
        Id = id;
        Type = type;
        _key = KeyPrefixPrivateMsg + content;
    }

    private string GetMessageFromKey() {
        if (_key != null) {
            var msg = Singleton<ServerTranslationManager>.Instance.T(_key, null);
            return msg;
        } else {
            return "";
        }
    }
}
/// <summary>
/// A mutable holder for one receiver and that receiver's messages, created only through Empty
/// because the constructor is private.
/// </summary>
public class PoolMessages {
    public string Type { get; private set; }
    public ReceiverInfo ReceiverInfo { get; private set; }
    public IReadOnlyList<PoolMessage> Messages { get; private set; }
    /// <summary>
    /// Counts as empty with no receiver or with zero messages, whichever Type is set.
    /// </summary>
    public bool IsEmpty { get { return ReceiverInfo == null || Messages.Count == 0; } }

    /// <summary>
    /// Needs both the type and the receiver id to match; with no receiver it is always false.
    /// </summary>
    public bool IsSameReceiver(string type, int receiverGcId) {
        return type == Type
            && ReceiverInfo != null && ReceiverInfo.Id == receiverGcId;
    }

    private PoolMessages() {
        ReceiverInfo = null;
        Messages = new PoolMessage[] { };
    }

    public void SetReceiverMessages(string type, ReceiverInfo receiverInfo, IReadOnlyList<PoolMessage> messages) {
        Type = type;
        ReceiverInfo = receiverInfo;
        Messages = messages;
    }

    /// <summary>
    /// Replaces only the receiver and keeps Type and Messages, which pairs with
    /// ReceiverInfo.UpdateRemainMessageQuota returning a new object.
    /// </summary>
    public void UpdateReceiverInfo(ReceiverInfo receiverInfo) {
        ReceiverInfo = receiverInfo;
    }

    /// <summary>
    /// Each read returns a new instance, so two callers never share one empty holder.
    /// </summary>
    public static PoolMessages Empty { get { return new PoolMessages(); } }
}
public class PrivateMessage : Message {
    public const string ServerClassNamePrivate = "PrivateMsg";
    public const string ServerClassNameGroupPrivate = "Message";
    public const string ParamsKeySenderName = "sender_name";
    public const string ParamsKeyGiftCount = "num";
    public const string ParamsKeyPropsName = "prop_name";

    public static PrivateMessage NewFromJson(object data) {
        PrivateMessage message = new PrivateMessage();
        message.RestoreFromJson(data as Dictionary<string, object>);
        return message;
    }

    protected override void RestoreFromJson(Dictionary<string, object> data) {
        base.RestoreFromJson(data);
        // A group private message is told apart only by the lack of a "viewed" key.
        isGroupPrivateMessage = !data.ContainsKey("viewed");

        string senderGcId = "";  // network response format
        string receiverGcId = ""; // network response format
        // Indexing sender_gc_id throws if the key is absent, while the receiver key, spelled
        // "reciever_gc_id" as the server sends it, is checked first.
        if (data["sender_gc_id"] != null) {
            senderGcId = data["sender_gc_id"].ToString();
        }

        if (data.ContainsKey("reciever_gc_id") && data["reciever_gc_id"] != null) {
            receiverGcId = data["reciever_gc_id"].ToString();
        }

        // Both ids stay -1 when absent or null; a non-numeric value makes Convert.ToInt32 throw
        // FormatException.
        if (senderGcId != "") msgSenderGcId = Convert.ToInt32(senderGcId);
        if (receiverGcId != "") msgReceiverGcId = Convert.ToInt32(receiverGcId);

        // The title_params and content_params keys must exist even when null; title is filled
        // before content, and either may set senderShowName.
        if (data["title_params"] != null) {
            title = MakeReplaceParameter(title, data["title_params"].ToString());
        }

        if (data["content_params"] != null) {
            content = MakeReplaceParameter(content, data["content_params"].ToString());
        }
    }

    /// <summary>
    /// Turns paramsText such as "{sender_name: Amy, num: 3}" into sender_name=Amy and num=3 by
    /// stripping spaces and braces, splitting on commas and then colons, and replaces each %{key}
    /// in orgText, so "%{sender_name} sent %{num}" becomes "Amy sent 3". Spaces inside values are
    /// removed too, and only the part after the first colon is kept, so "a:b:c" gives value "b".
    /// </summary>
    private string MakeReplaceParameter(string orgText, string paramsText) {
        Regex r = new Regex("%{(.*?)}", RegexOptions.IgnoreCase);

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        if (!string.IsNullOrEmpty(paramsText)) {
            // A pair with no colon or a repeated key throws inside this block, which logs the
            // error and returns the text unchanged.
            try {
                paramsText = paramsText.Replace(" ", "");
                paramsText = paramsText.Replace("{", "");
                paramsText = paramsText.Replace("}", "");
                string[] keyAndParams = paramsText.Split(',');
                for (int i = 0; i < keyAndParams.Length; i++) {
                    parameters.Add(keyAndParams[i].Split(':')[0], keyAndParams[i].Split(':')[1]);
                }
            } catch (Exception e) {
                Debug.LogError(e.Message);
                return orgText;
            }
        }

        if (parameters.Count > 0) {
            // A placeholder with no entry in parameters throws KeyNotFoundException here, outside
            // the try block.
            foreach (Match match in r.Matches(orgText)) {
                var key = match.Value.Replace("%", "").Replace("{", "").Replace("}", "");
                if (key == ParamsKeySenderName) {
                    senderShowName = parameters[key];
                }

                if (key == ParamsKeyPropsName) {
                    // The prop placeholder is replaced with the translated name first, so the
                    // generic Replace below finds nothing left to change; a null name removes the
                    // placeholder.
                    orgText = orgText.Replace(match.Value, GetPropsNameFromMsg(parameters[key]));
                }

                orgText = orgText.Replace(match.Value, parameters[key]);
            }
        }

        return orgText;
    }

    /// <summary>
    /// Strips the wrapper and quotes, so getI18nMonsterName("badge_pua_2") becomes "badge_pua_2";
    /// any exception in the lookup or translation returns the raw snippet instead.
    /// </summary>
    private static string GetPropsNameFromMsg(string jsCode) {
        try {
            // "getI18nMonsterName(\"badge_pua_2\")"
            string propsNameKey = jsCode.Replace("getI18nMonsterName(", " ").Replace(")", " ").Replace("\"", "").Trim();
            var props = Singleton<PropsManager>.Instance.FindPropsByName(propsNameKey);
            var propsName = props.GetTranslatedName();
            return propsName;
        } catch (Exception) {
            return jsCode;
        }
    }

    public int msgSenderGcId = -1;
    public int msgReceiverGcId = -1;
    public string senderShowName = "";
    public bool isGroupPrivateMessage;
}
public class PublicMessage : Message {
    public const string ServerClassName = "PublicMsg";

    public static PublicMessage NewFromJson(object data) {
        PublicMessage message = new PublicMessage();
        message.RestoreFromJson(data as Dictionary<string, object>);
        return message;
    }

    protected override void RestoreFromJson(Dictionary<string, object> data) {
        base.RestoreFromJson(data);
        // course_id and release_time must both be present and parseable or restoring throws.
        courseId = Convert.ToInt32(data["course_id"]);
        releaseTime = DateTime.Parse(data["release_time"].ToString());
        // Read only when released strictly before the last local check time; a message released
        // exactly at that time stays unread.
        isRead = DateTime.Compare(releaseTime, Singleton<MessageCenter>.Instance.LastCheckTimestampLocal()) < 0;
    }

    public int courseId = -1;
    public DateTime releaseTime = DateTime.Today;
}
/// <summary>
/// Immutable; a change in quota yields a new instance instead of an edit.
/// </summary>
public class ReceiverInfo {
    public int Id { get; }
    public int Level { get; }
    public string Nickname { get; }
    public string ProfilePictureUrl { get; }
    public int RemainMessageCount { get; }

    public ReceiverInfo(int id, int level, string nickname, string profilePictureUrl, int remainMessageCount) {
        Id = id;
        Level = level;
        Nickname = nickname;
        ProfilePictureUrl = profilePictureUrl;
        RemainMessageCount = remainMessageCount;
    }

    public ReceiverInfo UpdateRemainMessageQuota(int quota) {
        return new ReceiverInfo(Id, Level, Nickname, ProfilePictureUrl, quota);
    }
}
public class Partner {
    public const string NameDog = "dog";
    public const string NameCat = "cat";

    public string Name { get; set; }

    /// <summary>
    /// Compares the name stored at index EnumDataName of each value's attribute with Name, so "cat"
    /// gives Cat; with no match the result is Unknown.
    /// </summary>
    public Type PartnerType {
        get {
            foreach (Type type in Enum.GetValues(typeof(Type))) {
                if (type.GetEnumDataList(EnumDataName) == Name)
                    return type;
            }
            return Type.Unknown;
        }
    }

    public string TranslationKey {
        // For example a Name of "dog" gives "pets.names.dog".
        get { return "pets.names." + Name; }
    }

    public enum Type {
        [EnumDataList(NameDog, "PartnerDog")] Dog,
        [EnumDataList(NameCat, "PartnerCat")] Cat,
        Unknown = -1
    }

    /// <summary>
    /// Indexes into each EnumDataList attribute: 0 holds the name matched by PartnerType and 1
    /// holds the resource name such as "PartnerDog".
    /// </summary>
    public const int EnumDataName = 0;
    public const int EnumDataResource = 1;
}
public class PartnerDialogue {
    public string CharacterName { get; private set; }
    public string Title { get; private set; }
    public string Dialogue { get; private set; }
    public bool IsLeft { get; private set; }
    public bool HasCharacter { get { return !string.IsNullOrEmpty(CharacterName); } }

    /// <summary>
    /// Maps the digits after the colour tag to hex colours; any other number throws
    /// KeyNotFoundException while parsing dialogue.
    /// </summary>
    private static readonly Dictionary<int, string> ColorMap = new Dictionary<int, string>() {
        { 0, "#FFFFFF" },
        { 1, "#2EC9ED" },
        { 2, "#FFBA55" }
    };

    /// <summary>
    /// Static, so every dialogue shares it, and ParseNames keeps the first value added for a name.
    /// </summary>
    private static readonly Dictionary<string, string> NamesMap = new Dictionary<string, string>();
    private const string CharacterNameTag = "MYHEAD"; 
    /// <summary>
    /// Matches a side marker and a bracketed speaker, such as \L[cat], whose L sets IsLeft.
    /// </summary>
    private const string PatternCharacter = @"\\([L|R])\[([^\[\]]+)\]";
    /// <summary>
    /// Matches \N[...], which is replaced by the player's nickname.
    /// </summary>
    private const string PatternNickname = @"\\N(\[[^\[\]]+\])";
    /// <summary>
    /// Matches \c with a number and the text up to the next backslash.
    /// </summary>
    private const string PatternColor = @"\\c(\d+)([^\\]*)";

    public static void ParseNames(Dictionary<string, object> namesMap) {
        foreach (KeyValuePair<string, object> kvp in namesMap) {
            var characterName = ParseCharacterName(kvp.Key);
            if(!NamesMap.ContainsKey(characterName))
                NamesMap.Add(characterName, kvp.Value.ToString());
        }
    }

    /// <summary>
    /// The speaker is parsed before the dialogue body, and both read the same raw text.
    /// </summary>
    public PartnerDialogue(string dialogueText) {
        ParseCharacter(dialogueText);
        ParseDialogue(dialogueText);
    }

    /// <summary>
    /// With no speaker tag the match groups are empty, so IsLeft is false, CharacterName is empty
    /// and the narrator title is used.
    /// </summary>
    private void ParseCharacter(string dialogueText) {
        var match = Regex.Match(dialogueText, PatternCharacter);
        IsLeft = match.Groups[1].Value == "L";
        CharacterName = ParseCharacterName(match.Groups[2].Value);
        var ntmEntity = CharacterName.Split('_');

        if (string.IsNullOrEmpty(CharacterName)) {
            Title = ScriptLocalization.Get("Map/Partner/Narrator");
            return;
        }
        
        // Tries the full name first and then the part before the first underscore, so "cat_happy"
        // falls back to "cat"; if neither is in the map the indexer throws.
        var nameTranslateKey = NamesMap.ContainsKey(CharacterName) ? NamesMap[CharacterName] : NamesMap[ntmEntity[0]];
        Title = Singleton<ServerTranslationManager>.Instance.T(nameTranslateKey, null);
    }

    /// <summary>
    /// The speaker and nickname tags are removed before colours are applied because the colour text
    /// stops at the next backslash, and any tag left in place would cut the coloured span short.
    /// </summary>
    private void ParseDialogue(string dialogueText) {
        var replaceCharacter = Regex.Replace(dialogueText, PatternCharacter, string.Empty);
        string studentName = " " + Singleton<UserManager>.Instance.currentUser.nickname + " ";
        var replaceNickname = Regex.Replace(replaceCharacter, PatternNickname, studentName);
        // For example \c1Hello becomes <color=#2EC9ED>Hello</color>.
        Dialogue = Regex.Replace(replaceNickname, PatternColor,
            match => string.Format("<color={0}>{1}</color>", ColorMap[int.Parse(match.Groups[1].Value)], match.Groups[2]));
    }

    /// <summary>
    /// Replaces the MYHEAD tag with the race name of the current character, so "MYHEAD_smile" takes
    /// that race as its prefix; without the tag, a current gc or a character, the text is returned
    /// unchanged.
    /// </summary>
    private static string ParseCharacterName(string characterText) {
        if (!characterText.Contains(CharacterNameTag)) {
            return characterText;
        }

        var gc = Singleton<UserManager>.Instance.CurrentGc();
        if (gc == null) {
            return characterText;
        }

        var currentCharacter = gc.Character();
        if (currentCharacter == null) {
            return characterText;
        }

        var currentGcRace = Character.GetCharacterNameFromRace(currentCharacter.key);
        return characterText.Replace(CharacterNameTag, currentGcRace);
    }
}
public class Monster {
    public const string PropMonster = "monster";
    public const string PropMaterial = "material";
    public const string PropSelf = "self_prop";
    public const string PropTerrain = "terrain_prop";
    public const string PropWild = "wild_prop";
    public const string PropAttack = "attack_prop";
    public const string PropDefend = "defend_prop";
    public const string PropView = "view_prop";
    public const string PropHola = "hola_prop";

    private const int GiftPriceConst = 100;

    private static readonly List<string> PortalUseCheckProps = new List<string> {
        "portal",
        "golden_portal",
        "diamond_portal",
        "angel_portal",
    };

    private static readonly List<string> UniquePurchasedProps = new List<string> {
	    "junior_high_parachute",
        "chuanhua_parachute",
        "fast_track_parachute",
        "high_school_parachute"
    };

    /// <summary>
    /// Keyed by prop name; a prop is range-placeable only when its name is a key here, and props
    /// with no entry get a null placeEffect.
    /// </summary>
    private static readonly Dictionary<string, HexEffect> PlacePropsEffects = new Dictionary<string, HexEffect>() {
        {"flame_thrower", new HexEffect(HexEffect.EffectType.Flame, HexEffect.PlaceType.Radial, 1, 3, 12, HexEffect.PlaceWay.Choice)},
        {"witch_wand", new HexEffect(HexEffect.EffectType.Flame, HexEffect.PlaceType.Radial, 1, 3, 12, HexEffect.PlaceWay.Choice)},
        {"firecracker", new HexEffect(HexEffect.EffectType.Flame, HexEffect.PlaceType.Radial, 1, 3, 12, HexEffect.PlaceWay.Choice)},
        {"water_gun", new HexEffect(HexEffect.EffectType.Water, HexEffect.PlaceType.Radial, 1, 3, 12, HexEffect.PlaceWay.Choice)},
        {"bullhorn", new HexEffect(HexEffect.EffectType.Flame, HexEffect.PlaceType.Radial, 1, 3, 12, HexEffect.PlaceWay.Choice)},
        {"bomb", new HexEffect(HexEffect.EffectType.Explode, HexEffect.PlaceType.Round, 4, 3, 20, HexEffect.PlaceWay.Choice)},
        {"passionate_pumpkin", new HexEffect(HexEffect.EffectType.Explode, HexEffect.PlaceType.Round, 4, 3, 20, HexEffect.PlaceWay.Choice)},
        {"water_balloon", new HexEffect(HexEffect.EffectType.Water, HexEffect.PlaceType.Round, 4, 3, 20, HexEffect.PlaceWay.Choice)},
        {"pull_monster_to_self", new HexEffect(HexEffect.EffectType.Nothing, HexEffect.PlaceType.Round, 1, 1, 6, HexEffect.PlaceWay.Choice)},
        {"pull_up_monster", new HexEffect(HexEffect.EffectType.Ui, HexEffect.PlaceType.Round, 1, 1, 6, HexEffect.PlaceWay.Choice)},
        {"nian", new HexEffect(HexEffect.EffectType.Nothing, HexEffect.PlaceType.Round, 1, 1, 6, HexEffect.PlaceWay.Choice)},
        {"marine_conservator", new HexEffect(HexEffect.EffectType.Sink, HexEffect.PlaceType.Point, 1, 1, 5, HexEffect.PlaceWay.Local)},
    };

    public int id { get; set; }
    public string kind { get; set; }
    public string name { get; set; }
    public int money { get; set; }
    public int level { get; set; }
    public int sell_price { get; set; }
    public string url { get; set; }
    public bool can_be_gifted { get; set; }

    public bool isRangePlaceable {
        get { return PlacePropsEffects.ContainsKey(name); }
    }

    public HexEffect placeEffect {
        get { return isRangePlaceable ? PlacePropsEffects[name] : null; }
    }

    public bool isUniquePurchased {
        get { return UniquePurchasedProps.Contains(name); }
    }

    public bool isPortalUseCheck {
        get { return PortalUseCheckProps.Contains(name); }
    }

    /// <summary>
    /// Returns null when any lookup throws, e.g. when the current locale or the "name" key is
    /// missing from translations.
    /// </summary>
    public string GetTranslatedName() {
        try {
            return GetTranslation("name");
        } catch (Exception) {
            return null;
        }
    }

    /// <summary>
    /// Gives "[name]" followed by the localized not-in-course tip when the name can't be
    /// translated, and the empty string when it can.
    /// </summary>
    public string GetNotOpenMessage {
        get {
            return string.IsNullOrEmpty(GetTranslatedName())
                ? "[" + name + "]" + ScriptLocalization.Get("Map/Backpack/Tips/NoSuchMonsterInThisCourse")
                : string.Empty;
        }
    }

    /// <summary>
    /// Unlike GetTranslatedName, this lookup and the feature and popup ones throw when the locale
    /// or key is missing.
    /// </summary>
    public string GetTranslatedDescription() {
        return GetTranslation("desc");
    }

    public string GetTranslatedFeature() {
        return GetTranslation("feature");
    }

    public string GetTranslatedPopupMessage() {
        return DeleteIllegalString(GetTranslation("pop_msg"));
    }

    /// <summary>
    /// Integer division by 100, so money 250 gives 2 and anything under 100 gives 0.
    /// </summary>
    public int GiftPrice() {
        return money / GiftPriceConst;
    }

    private static string CurrentLocale() {
        return Singleton<UserManager>.Instance.currentUser.language_setting;
    }

    private string GetTranslation(string key) {
        string locale = CurrentLocale();
        // Returns the empty string only when translations is null; it starts out as an empty
        // dictionary, so a locale missing from it throws.
        return translations == null ? "" : translations[locale][key].ToString();
    }

    /// <summary>
    /// Removes "&lt;br" with any following '&gt;' and a run of non-word characters or underscores,
    /// so "Hi&lt;br&gt; there" becomes "Hithere".
    /// </summary>
    private static string DeleteIllegalString(string originalText) {
        return new Regex(@"<br>*[\W_]+").Replace(originalText, "");
    }

    /// <key>locale</key> <value>locales</value>
    public Dictionary<string, Dictionary<string, object>> translations = new Dictionary<string, Dictionary<string, object>>();
}
/// <summary>
/// Keeps the material dictionary passed in without copying it, so later changes by the caller show
/// through.
/// </summary>
public class Recipe {
    public int needMoney;
    public int needLevel;
    public int id;
    public int resultPropId;
    public Dictionary<int, int> materialDic;

    public Recipe(int needMoney, int needLevel, Dictionary<int, int> materialDic, int id, int resultPropId) {
        this.needMoney = needMoney;
        this.needLevel = needLevel;
        this.id = id;
        this.resultPropId = resultPropId;
        this.materialDic = materialDic;
    }
}
/// <summary>
/// Keeps two separate records: reading answers, matched by question id and type, and exam answers,
/// kept by question id together with the order in which exam questions were first answered.
/// </summary>
public class AnswerHistory {
    public const string NoAnswers = "NO_ANSWERS";
    public const string Timeout = "TIMEOUT";

    private const string QTableChoice = "question_choice";
    private const string QTableEssay = "question_basics";

    #region Method: AddAnswerHistory

    /// <summary>
    /// For an existing entry only isCorrect and answer change, and its isAnswerOpen flag stays as
    /// it was.
    /// </summary>
    public void AddAnswerHistory(int qId, int qType, bool isCorrect, string[] answer, bool isAnswerOpen = false) {
        var history = GetAnsweredReadingHistory(qId, qType);
        if (history != null) {
            history.isCorrect = isCorrect;
            history.answer = answer;
        } else {
            var newHistory = new ReadingHistory() {
                qId = qId,
                qType = qType,
                isCorrect = isCorrect,
                answer = answer,
                isAnswerOpen = isAnswerOpen,
                isAnswered = true,
            };
            _readingHistory.Add(newHistory);
        }
    }

    /// <summary>
    /// For an existing entry only isCorrect and isAnswerOpen change and the stored answer is kept;
    /// otherwise the given object itself is stored.
    /// </summary>
    public void AddOrReplaceHistory(ReadingHistory rh) {
        var history = GetAnsweredReadingHistory(rh.qId, rh.qType);
        if (history != null) {
            history.isCorrect = rh.isCorrect;
            history.isAnswerOpen = rh.isAnswerOpen;
        } else {
            _readingHistory.Add(rh);
        }
    }

    #endregion

    #region Method: GetAllHistoryCorrect

    /// <summary>
    /// True for an empty history, since TrueForAll holds on an empty list.
    /// </summary>
    public bool GetAllHistoryCorrect() {
        return _readingHistory.TrueForAll(history => history.isAnswered && history.isCorrect);
    }

    #endregion

    #region Method: StartExamQuestion

    /// <summary>
    /// Restarts timing for a question already present; starting a question does not mark it
    /// answered.
    /// </summary>
    public void StartExamQuestion(int qId) {
        if (_answeredExam.ContainsKey(qId)) {
            _answeredExam[qId].CostTime = _answeredExam[qId].CostTime.StartNow();
        } else {
            _answeredExam.Add(qId, new ExamAnswer {
                CostTime = CostTime.NotStarted.StartNow()
            });
        }
    }

    #endregion

    #region Method: EndExamQusetion

    public void EndExamQuestion(int qId) {
        // The question must already have an exam entry, created by StartExamQuestion or
        // AddExamAnswerHistory, or Require fails.
        Domain.Common.Contracts.Require(_answeredExam.ContainsKey(qId), "Can only end started exam question");
        _answeredExam[qId].CostTime = _answeredExam[qId].CostTime.EndNow();
    }

    #endregion

    #region Method: AddExamAnswerHistory

    /// <summary>
    /// The answers are copied into a new list, and the id goes into the answered list only once, so
    /// that list keeps first-answer order.
    /// </summary>
    public void AddExamAnswerHistory(int qId, IEnumerable<string> answer) {
        if (_answeredExam.ContainsKey(qId)) {
            _answeredExam[qId].answer = answer.ToList();
        } else {
            _answeredExam.Add(qId, new ExamAnswer {
                answer = answer.ToList()
            });
        }

        if (!IsAnswered(qId)) {
            _answeredExamQuestionIds.Add(qId);
        }
    }

    #endregion

    #region Method: UpdateExamAnswerResult

    public void UpdateExamAnswerResult(IEnumerable<QuestionResult> questionResults) {
        foreach (var result in questionResults) {
            // Results for ids never answered are ignored; each answered id has an exam entry
            // because both are added in the same call.
            if (IsAnswered(result.questionId)) {
                _answeredExam[result.questionId].isCorrect = result.isCorrect;
            }
        }
    }

    #endregion


    #region Method: GetExamAnswers

    /// <summary>
    /// Returns a new array for an answered question and null otherwise.
    /// </summary>
    public string[] GetExamAnswers(int qId) {
        return IsAnswered(qId)
            ? _answeredExam[qId].answer.ToArray()
            : null;
    }

    public bool GetExamAnswerIsCorrect(int qId) {
        return IsAnswered(qId) && _answeredExam[qId].isCorrect;
    }

    #endregion

    #region Method: SetQuestionPairs

    /// <summary>
    /// Both setters store the caller's list itself, so later changes to it show up here.
    /// </summary>
    public void SetQuestionPairs(List<ReadingSubQuestionPair> pairs) {
        _readingQuestionPairs = pairs;
    }

    public void SetExamQuestionIds(List<int> questionIds) {
        _examQuestionIds = questionIds;
    }
    #endregion

    #region Method: GetAnswerQuestionIds

    /// <summary>
    /// Returns the internal list, so a caller that changes it changes which questions count as
    /// answered.
    /// </summary>
    public List<int> GetAnsweredExamQuestionIds() {
        return _answeredExamQuestionIds;
    }
    #endregion

    #region Method: GetUnAnsweredQuestionIds

    /// <summary>
    /// Keeps the order of the ids set by SetExamQuestionIds.
    /// </summary>
    public List<int> GetUnAnsweredQuestionIds() {
        var ids = new List<int>();
        foreach (var id in _examQuestionIds) {
            if(!_answeredExamQuestionIds.Contains(id))
                ids.Add(id);
        }

        return ids;
    }
    #endregion

    #region Method: GetAnswerQuestionPairs

    /// <summary>
    /// 取得未回答問題對的問題對
    /// (已回答的問題對會進reading history, 未回答就只有在question pair里)
    /// </summary>
    public List<ReadingSubQuestionPair> GetUnAnsweredQuestionPairs() {
        var pairs = new List<ReadingSubQuestionPair>();
        foreach (var pair in _readingQuestionPairs) {
            // A history entry counts here even when its isAnswered flag is false, since only id
            // and type are compared.
            if(!GetAllAnsweredReadingHistories().Any(a=>a.qId == pair.qId && a.qType == pair.qType))
                pairs.Add(pair);
        }

        return pairs;
    }
    #endregion

    #region Method: GetAllAnsweredReadingHistories

    /// <summary>
    /// 取得已回答的問題對
    /// </summary>
    public List<ReadingHistory> GetAllAnsweredReadingHistories() {
        return _readingHistory;
    }
    #endregion

    #region Method: GetAnsweredReadingHistory

    public ReadingHistory GetAnsweredReadingHistory(int qId, int qType) {
        // Returns null when no entry matches; the isAnswered flag is not checked.
        return _readingHistory.FirstOrDefault(r => r.qId == qId && r.qType == qType);
    }
    #endregion

    #region Method: IsAnswered

    public bool IsAnswered(int qId) {
        return _answeredExamQuestionIds.Contains(qId);
    }

    #endregion

    #region Method: GetPreQuizAnswerResults

    /// <summary>
    /// One "true" or "false" for each history entry, in the order the entries were added.
    /// </summary>
    public string[] GetPreQuizAnswerResults() {
        return _readingHistory
                .Select(t => t.isCorrect.ToString().ToLower())
                .ToArray();
    }
    #endregion

    #region Method: GenerateJsonAnswer

    /// <summary>
    /// Writes one log entry for each question pair in pair order, using a placeholder answer of
    /// TIMEOUT or NO_ANSWERS for pairs with no history. For example, two pairs where the second is
    /// unanswered after a timeout give questionCount 2 and a last entry like
    /// {"qTableName":"question_choice","qID":"7","answer":["TIMEOUT"]}.
    /// </summary>
    public string GenerateJsonAnswer(bool isTimeout) {
        var jsonSb = new StringBuilder("{");
        jsonSb.Append("\"materialOrder\":" + 1 + ",");
        jsonSb.Append("\"questionCount\":" + _readingQuestionPairs.Count + ",");
        jsonSb.Append("\"lastSolveQOrder\":" + _readingQuestionPairs.Count + ",");
        jsonSb.Append("\"submitAnswerLog\":[");

        var counter = 0;
        foreach (var history in from pair in _readingQuestionPairs
                 let history = _readingHistory.FirstOrDefault(r => r.qId == pair.qId && r.qType == pair.qType)
                 select history == null ? new ReadingHistory {
                     qId = pair.qId,
                     qType = pair.qType,
                     isCorrect = false,
                     answer = new[] {
                         isTimeout ? Timeout : NoAnswers
                     },
                     isAnswerOpen = pair.qType == (int)Question.QuestionType.Essay,
                     isAnswered = false
                 } : history) {
            jsonSb.Append("{");
            jsonSb.Append("\"qTableName\":\"" + GetQTable(history) + "\",");
            jsonSb.Append("\"qID\":\"" + history.qId + "\",");
            jsonSb.Append("\"answer\":[");
            // An empty answer array becomes a single quoted placeholder, and empty or null items
            // become the placeholder before each is JSON-serialized, which quotes and escapes it.
            jsonSb.Append(history.answer.Length == 0
                ? string.Format("\"{0}\"", isTimeout ? Timeout : NoAnswers)
                : string.Join(",", history.answer.Select(
                    ans => string.IsNullOrEmpty(ans)
                        ? isTimeout ? Timeout : NoAnswers
                        : ans).Select(
                            ans => MiniJSON.Json.Serialize(ans)).ToArray()));
            jsonSb.Append("]");
            jsonSb.Append("}");

            // A comma follows every entry except the last, since there is exactly one entry for
            // each pair.
            if (counter < _readingQuestionPairs.Count - 1) {
                jsonSb.Append(",");
            }

            counter++;
        }

        jsonSb.Append("]");

        jsonSb.Append("}");

        return jsonSb.ToString();
    }

    /// <summary>
    /// Writes an object keyed by quoted question id, e.g. {"12":...,"15":...}, with a comma before
    /// every entry but the first. It changes the stored answers in place: empty items become the
    /// placeholder, and on timeout every NO_ANSWERS substring becomes TIMEOUT, so the changes stay
    /// for later calls.
    /// </summary>
    public string GenerateExamJsonAnswer(bool isTimeout) {
        var jsonSb = new StringBuilder("{");
        foreach (var answer in _answeredExam) {
            if (answer.Key != _answeredExam.First().Key) {
                jsonSb.Append(",");
            }

            jsonSb.Append("\"" + answer.Key + "\":");
            answer.Value.answer = answer.Value.answer.Select(a => string.IsNullOrEmpty(a) 
                ? (isTimeout ? Timeout : NoAnswers) : a).ToList();
            if (isTimeout) {
                answer.Value.answer = answer.Value.answer.Select(a => a.Replace(NoAnswers, Timeout)).ToList();
            }

            if (answer.Value.answer.Count == 0) {
                answer.Value.answer.Add(isTimeout ? Timeout : NoAnswers);
            }
            jsonSb.Append(answer.Value.ToJsonString());
        }

        jsonSb.Append("}");

        return jsonSb.ToString();
    }

    /// <summary>
    /// Only Essay maps to the basics table; DynaChoice and every other type use the choice table.
    /// </summary>
    private static string GetQTable(ReadingHistory history) {
        switch (history.qType) {
            case (int)Question.QuestionType.DynaChoice:
                return QTableChoice;
            case (int)Question.QuestionType.Essay:
                return QTableEssay;
            default:
                return QTableChoice;
        }
    }

    #endregion

    private List<ReadingSubQuestionPair> _readingQuestionPairs = new List<ReadingSubQuestionPair>();
    private List<int> _examQuestionIds = new List<int>();
    /// <summary>
    /// Holds exam ids in first-answer order; IsAnswered and the unanswered lists read it.
    /// </summary>
    private readonly List<int> _answeredExamQuestionIds = new List<int>();
    private readonly List<ReadingHistory> _readingHistory = new List<ReadingHistory>();
    /// <summary>
    /// Holds entries for questions that were started or answered, so started but unanswered
    /// questions are written out too.
    /// </summary>
    private readonly Dictionary<int, ExamAnswer> _answeredExam = new Dictionary<int, ExamAnswer>();
}
