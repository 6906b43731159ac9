/*
 * Keeps an in-memory catalog of props and monsters and the shop listing, both loaded from the
 * server, and sends requests to use, place or take back items. RefreshMonsters fetches
 * translations first, then the catalog, and attaches each translation set to its matching entry;
 * later lookups by id or name search that list. RefreshShopItems rebuilds the shop list and its
 * per-kind sublists, which GetShopItemsByKind reads. DoUse chooses between an immediate empty
 * result, a use request and a placement request by kind, and use responses can raise the buff
 * event and show a gain tip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UniRx;
using UniRx.Async;
using UnityEngine;
using Valderix.Models;
using Valderix.Service.Requests;
using Valderix.Service.Response;
using Valderix.Exceptions;
using I2.Loc;

public class PropsManager : Singleton<PropsManager>
{
    /// <summary>
    /// Keys for GetShopItemsByKind: All returns the whole shop list, while Monster, Terrain and
    /// Prop are the only keys RefreshShopItems adds to _itemKinds.
    /// </summary>
    public const string KindAll     = "All";
    public const string KindMonster = "Monster";
    public const string KindLand    = "Terrain";
    public const string KindProp    = "Prop";
    public const string KindMaterial = "Material";

    /// <summary>
    /// KindsInMonster, KindsInTerrain and KindsInProp are matched exactly, case included, against
    /// each item's kind after FilterMonsterKind when RefreshShopItems splits the shop list.
    /// </summary>
    public static readonly List<string> KindsInMonster  = new List<string> { "monster" };
    public static readonly List<string> KindsInTerrain  = new List<string> { "terrain_prop" };
    public static readonly List<string> KindsInForge    = new List<string> { "material" };
    public static readonly List<string> KindsInProp     = new List<string> { "self_prop", "attack_prop", "defend_prop", "wild_prop", "view_prop", "hola_prop" };
    public static readonly List<string> KindsForSelf    = new List<string> { "self_prop", "monster", "terrain_prop", "attack_prop", "defend_prop", "view_prop" };
    public static readonly List<string> KindsForWild    = new List<string> { "self_prop", "wild_prop", "view_prop" };
    public static readonly List<string> KindsForOther   = new List<string> { "self_prop", "view_prop" };

    public static readonly List<string> DoubleCheckTreasureUseIntention  = new List<string> {
        "grimm_treasure",
        "stone_brick_chest",
        "tier1_terrain_chest",
        "tier2_terrain_chest",
        "tier3_terrain_chest",
        "rare_terrain_chest",
        "super_rare_terrain_chest",
        "boss_chest",
        "energy_chest",
        "dalteto_gacha"
    };
    public static readonly List<string> DoubleCheckParachuteUseIntention = new List<String>
    {
        "junior_high_parachute",
        "chuanhua_parachute",
        "fast_track_parachute",
        "high_school_parachute"
    };

    public delegate void OnPropsHasBuffInfo(Dictionary<string, object> buffInfo);

    private const string TitleFragment = "fragment";
    /// <summary>
    /// Image folders chosen by GetPropImageData: PropsPath by default, MonstersPath when
    /// isLandMonster is true.
    /// </summary>
    private const string PropsPath ="Images/Monsters/";
    private const string MonstersPath ="Images/LandMonsters/";
    private const int DefaultRefreshDayPeriod = 3;
    /// <summary>
    /// Zone id sent by PlaceItem when no radial direction applies.
    /// </summary>
    private const int DefaultZid = -1;
    /// <summary>
    /// Marks fragment images in the url-derived name; when present, GetPropImageData strips
    /// everything up to the first underscore.
    /// </summary>
    private const string PropFragmentPrefix = "fr_";

    // Props that support using quantity
    private static readonly List<string> SupportUsingQuantityItems = new List<string>
    {
        "rice_cake",
        "moon_cake",
        "Xmas_candy",
        "P_EnergyPill1",
        "P_EnergyPill2",
        "P_EnergyPill3",
        "chicken_soup",
        "green_magic_pill",
        "purple_magic_pill",
        "orange_magic_pill",
        "land_essence",
        "advanced_essence",
        "ultimate_essence",
        "red_envelope",
        "exchange_voucher_1000",
        "exchange_voucher_5000",
        "exchange_voucher_10000",
        "exchange_voucher_50000",
        "berserker_hatchet",
        "elder_tome",
        "philosophers_stone",
        "colossus_gauntlet"
    };

    /// <summary>
    /// Full catalog, replaced wholesale by SaveMonstersToLocal; every id and name lookup is a
    /// linear search that returns the first match.
    /// </summary>
    private List<Monster> _monsters = new List<Monster>();
    /// <summary>
    /// Raw translation records from the last successful RefreshTranslations; stays null until then
    /// and is left unchanged when that call returns early on BACKPACK_001.
    /// </summary>
    private List<object> _jsonTranslations;
    /// <summary>
    /// Readonly, so the reference handed out by GetShopItemsByKind and GetReleasedShopItems stays
    /// the same list across refreshes; RefreshShopItems clears and refills it in place.
    /// </summary>
    private readonly List<Monster> _shopItems = new List<Monster>();
    /// <summary>
    /// Per-kind shop sublists, replaced with a new dictionary on each refresh and empty before the
    /// first one.
    /// </summary>
    private Dictionary<string, List<Monster>> _itemKinds = new Dictionary<string, List<Monster>>();

    /// <summary>
    /// Raised by CheckPropsBuffInfo when a use response carries a non-null buff entry.
    /// </summary>
    private event OnPropsHasBuffInfo OnPropsHasBuffInfoHandler;


    public async UniTask RefreshMonsters()
    {
        await RefreshMonstersFromServer();
    }

    private async UniTask RefreshMonstersFromServer()
    {
        try
        {
            // Translations must load first because SaveMonstersToLocal attaches them to the fresh
            // catalog; if this returns early, the previous translation list is reused.
            await RefreshTranslations ();
            var response = await RequestManager.Instance.DoQueryAsync(APIMap.MonsterData ());
            SaveMonstersToLocal(response);
            // Stamped only when both the fetch and the save succeed.
            PreferenceManager.LastMonsterUpdateTime = DateTime.Now;
        }
        catch (Exception e)
        {
            // Any failure, including a missing key while parsing, is logged with its own text and
            // replaced by a localized message for the caller.
            Debug.LogError("RefreshMonstersFromServer Error : " + e.Message);
            throw new Exception(ScriptLocalization.Get("Map/Tip/FailedToLoadMonster"));
        }
    }

    /// <summary>
    /// Listeners receive the buff dictionary from a use response; pass the same delegate instance
    /// to the remove method to stop notifications.
    /// </summary>
    public void AddOnPropsHasBuffInfoListener(OnPropsHasBuffInfo l)
    {
        OnPropsHasBuffInfoHandler += l;
    }

    public void RemoveOnPropsHasBuffInfoListener(OnPropsHasBuffInfo l)
    {
        OnPropsHasBuffInfoHandler -= l;
    }

    /// <summary>
    /// Reads the amount after the last underscore, so exchange_voucher_5000 gives 5000; a name with
    /// no underscore is parsed whole, and any parse failure or null name yields 0.
    /// </summary>
    public int GetExchangeVoucherMoneyAmount(string propsName)
    {
        try
        {
            return Convert.ToInt32(propsName.Substring(propsName.LastIndexOf("_", StringComparison.Ordinal) + 1));
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Same lookup as FindPropsById, but an unknown id throws with a localized message instead of
    /// returning null.
    /// </summary>
    public Monster GetPropsInfo(int propsId)
    {
        var props = FindPropsById(propsId);
        if (props == null )
        {
            throw new Exception(ScriptLocalization.Get("Map/Tip/FailedToGetMonsterInfo"));
        }

        return props;
    }

    public Monster FindPropsById(int monsterId)
    {
        return _monsters.FirstOrDefault(m => m.id == monsterId);
    }

    public Monster FindPropsByName(string monsterName)
    {
        return _monsters.FirstOrDefault(m => m.name == monsterName);
    }

    /// <summary>
    /// The id must be in the loaded catalog, or reading its url throws. Example: url fr/slime
    /// becomes fr_slime, which has the fragment prefix, so the result is Images/Monsters/slime with
    /// IsFragment true.
    /// </summary>
    public PropImageData GetPropImageData(int monsterId, bool isLandMonster = false)
    {
        var monsterData = FindPropsById(monsterId);
        var path = isLandMonster? MonstersPath : PropsPath;

        var urlName = GetPropUrlName(monsterData.url);
        var isFragment = urlName.StartsWith(PropFragmentPrefix);
        var finalName = isFragment ? urlName.Substring(urlName.IndexOf('_') + 1) : urlName;

        return new PropImageData
        {
            ImagePath = path + finalName,
            IsFragment = isFragment
        };
    }

    public async UniTask RefreshTranslations()
    {
        try
        {
            var response = await RequestManager.Instance.DoQueryAsync(APIBackpack.MonsterTranslations());
            _jsonTranslations = response.GetListJsonData();
        }
        catch (Exception e)
        {
            if (e is ResponseHasErrorException)
            {
                // A BACKPACK_001 error ends the refresh quietly and keeps the old translations;
                // every other failure becomes the same localized exception.
                if( ((ResponseHasErrorException)e).ErrorCode == "BACKPACK_001" )
                {
                    return;
                }
                throw new Exception(ScriptLocalization.Get("Map/Tip/FailedToGetMonsterInfo"));
            }
            else
            {
                throw new Exception(ScriptLocalization.Get("Map/Tip/FailedToGetMonsterInfo"));
            }

        }
    }

    public async UniTask RefreshShopItems()
    {
        try
        {
            var request = APIBackpack.ShopItems();
            var response = await RequestManager.Instance. DoQueryAsync(request);

            // Clearing happens only after a response arrives, so a failed request keeps the
            // previous lists, while a parse failure leaves both empty.
            _shopItems.Clear();
            _itemKinds = new Dictionary<string, List<Monster>>();
            _shopItems.AddRange(ProcessServerData(response));

            // Each sublist is a new list but holds the same Monster objects, so renames by
            // UpdateShopItemLocale show up in them too.
            _itemKinds.Add(KindMonster, GetMonstersByKinds(_shopItems, KindsInMonster));
            _itemKinds.Add(KindLand,  GetMonstersByKinds(_shopItems, KindsInTerrain));
            _itemKinds.Add(KindProp,  GetMonstersByKinds(_shopItems, KindsInProp));
        }
        catch (Exception e)
        {
            if (e is ResponseHasErrorException)
            {
                // A BACKPACK_001 error from the request returns without error, leaving the
                // previous shop lists in place.
                if( ((ResponseHasErrorException)e).ErrorCode == "BACKPACK_001" )
                {
                    return;
                }
                throw new Exception(ScriptLocalization.Get("Map/Tip/FailedToGetMonsterInfo"));
            }
            else
            {
                throw new Exception(ScriptLocalization.Get("Map/Tip/FailedToGetMonsterInfo"));
            }
        }
    }

    /// <summary>
    /// Copies each catalog entry's translated name onto the shop item with the same id; shop items
    /// missing from the catalog keep their server name, so the catalog should be refreshed first.
    /// </summary>
    public void UpdateShopItemLocale()
    {
        foreach (var item in _shopItems)
        {
            var itemData = _monsters.FirstOrDefault(m => m.id == item.id);
            if(itemData != null)
                item.name = itemData.GetTranslatedName();
        }
    }

    /// <summary>
    /// Returns live lists, not copies; any kind other than All, Monster, Terrain or Prop throws
    /// KeyNotFoundException, as does every kind other than All before the first refresh.
    /// </summary>
    public List<Monster> GetShopItemsByKind(string kind)
    {
        return kind == KindAll ? _shopItems : _itemKinds[kind];
    }

    private void SaveMonstersToLocal(ServerResponse response)
    {
        _monsters = ProcessServerData(response);
       
        if(_jsonTranslations != null && _jsonTranslations.Count > 0)
        {
            foreach (var translation in _jsonTranslations)
            {
                // Each record must hold id, en, zh-TW and zh-CN keys; a missing key throws and
                // fails the whole refresh, while a language value that is not a dictionary is
                // stored as null.
                var data = (Dictionary<string, object>) translation;
                var tStrings = new Dictionary<string, Dictionary<string, object>>
                {
                    {"en", data["en"] as Dictionary<string, object>},
                    {"zh-TW", data["zh-TW"] as Dictionary<string, object>},
                    {"zh-CN", data["zh-CN"] as Dictionary<string, object>}
                };
                

                // Records whose id is not in the catalog are skipped.
                var monster = _monsters.FirstOrDefault (m => m.id == Convert.ToInt32(data["id"])); 
                if (monster != null)
                {
                    monster.translations.Clear ();
                    monster.translations = tStrings;
                }
            }
        }
        

    }   

    /// <summary>
    /// view_prop resolves at once with null and sends nothing; self_prop goes to the use endpoint
    /// with the quantity; every other kind is placed, and quantity is ignored.
    /// </summary>
    public UniTask<Dictionary<string, object>> DoUse(Monster monster, HexCoord placeCoord = null, HexCoord targetCoord = null, int quantity = 1)
    {
        switch (monster.kind)
        {
            case "view_prop":
                var completionSource = new UniTaskCompletionSource<Dictionary<string, object>>();
                completionSource.TrySetResult(null);
                return completionSource.Task;
            case "self_prop":
                return UseItem(monster, quantity);
        }

        var zid = DefaultZid;

        // Radial placements send the direction from placeCoord to targetCoord as zid and drop the
        // target; other placements send zid -1 with the target as given.
        if (monster.isRangePlaceable && monster.placeEffect.placeType == HexEffect.PlaceType.Radial)
        {
            zid = (int)HexUtils.GetRadialHexDirection(placeCoord, targetCoord);
            targetCoord = null;
        }

        return PlaceItem(monster, placeCoord, targetCoord, zid);
    }

    /// <summary>
    /// Runs as async void, so callers cannot await it; on failure the server message is shown in a
    /// modal.
    /// </summary>
    public async void TakeBackMonster(int monsterId, HexCoord coord)
    {
        try
        {
            var request = APIBackpack.TakeBackMonster(monsterId, coord);
            await RequestManager.Instance.DoQueryAsync(request);
            MapManager.Instance.RefreshMap();
        }
        catch (Exception e)
        {
            ModalFactory.Instance.ShowMessage(e.Message, TMPro.TextAlignmentOptions.Center);
            throw;
        }
    }

    private static bool IsMonsterNeedRefresh()
    {
        return DateTime.Now.Subtract(PreferenceManager.LastMonsterUpdateTime).Days > DefaultRefreshDayPeriod;
    }

    private async UniTask<Dictionary<string, object>> UseItem(Monster monster, int quantity)
    {
        try
        {
            var request = APIBackpack.UseItems(monster.id, quantity);
            var response = await RequestManager.Instance.DoQueryAsync(request); 
            // Buff listeners run before the gain tip, and both checks catch and log their own
            // errors, so a bad payload cannot fail a use that succeeded.
            CheckPropsBuffInfo (response.GetJsonData ());
            CheckGainPropsInfo (response.GetJsonData ());
            MapManager.Instance.RefreshMap();
            return response.GetJsonData();
        }
        catch (Exception e)
        {
            ModalFactory.Instance.ShowMessage(e.Message, TMPro.TextAlignmentOptions.Center);
            // The map is refreshed on failure as well as on success.
            MapManager.Instance.RefreshMap();
            throw;
        }
    }

    private async UniTask<Dictionary<string, object>> PlaceItem(Monster monster, HexCoord placeCoord, HexCoord targetCoord = null, int zid = DefaultZid)
    {
        try
        {
            var request = APIBackpack.PlaceItem(monster.id, placeCoord, targetCoord, zid);
            var response = await RequestManager.Instance.DoQueryAsync(request);
            // RefreshMap is not awaited, so this returns before the delayed hex refresh finishes.
            RefreshMap(placeCoord);
            return response.GetJsonData();
        }
        catch (Exception e)
        {
            Dictionary<string, string> errorParams = null;
            if (e is ResponseHasErrorException exception)
            {
                errorParams = exception.ErrorParams;
            }
            // Server error params, when present, fill in the translated message.
            ModalFactory.Instance.ShowMessage(ServerTranslationManager.Instance.T(e.Message, errorParams), TMPro.TextAlignmentOptions.Center);
            RefreshMap(placeCoord);
            throw;
        }
    }

    public List<Monster> GetReleasedShopItems()
    {
        return _shopItems;
    }

    public List<Monster> GetMonstersByKinds(IEnumerable<Monster> monsters, List<string> kinds)
    {
        // Example: an item with url P_Territory counts as terrain_prop whatever its server kind,
        // so it lands in the Terrain list.
        return monsters.Where(m => kinds.Contains(FilterMonsterKind(m))).ToList();
    }

    public bool IsSupportUsingQuantity(Monster monster)
    {
        // Matches on url, not name.
        return SupportUsingQuantityItems.Contains(monster.url);
    }
    
    private static async void RefreshMap (HexCoord hexCoord) {
        /* RefreshForShareVision */
        await MapManager.Instance.RefreshMap ();
        // The whole map is refreshed right away, and the placed hex again ten seconds later.
        await UniTask.Delay (TimeSpan.FromSeconds (10));
        await MapManager.Instance.RefreshHexagon(hexCoord);
    }
    private void CheckPropsBuffInfo(Dictionary<string, object> infoAfterUse)
    {
        try
        {
            // Listeners run only when the buff key exists and is non-null; a value that is not a
            // dictionary reaches them as null, and listener exceptions are logged here rather than
            // passed on.
            if (!infoAfterUse.ContainsKey ("buff")) {
                return;
            }
            if (infoAfterUse ["buff"] == null) {
                return;
            }
            OnPropsHasBuffInfoHandler?.Invoke(infoAfterUse ["buff"] as Dictionary<string, object>);
        }
        catch (Exception e)
        {
            Debug.LogError ("checkPropsBuffInfo error" + e);
        }
    }

    private void CheckGainPropsInfo(Dictionary<string, object> infoAfterUse)
    {
        try
        {
            if (!infoAfterUse.ContainsKey("gain_props") || infoAfterUse["gain_props"] == null)
            {
                return;
            }
            Dictionary<string, string> gainProps = new Dictionary<string, string>();
            List<object> temp = infoAfterUse["gain_props"] as List<object>;
            // A gain_props value that is not a list leaves temp null, so the Count read throws and
            // the catch logs it.
            if (temp.Count <= 0)
            {
                return;
            }
            for (int index = 0; index < temp.Count; index++)
            {
                Dictionary<string, object> one = temp [index] as Dictionary<string, object>;
                string name = one ["name"].ToString();
                string num = Convert.ToUInt32 (one ["num"]).ToString();
                // A repeated name makes Add throw, and num must fit ToUInt32; either failure is
                // logged and no tip appears.
                gainProps.Add(name, num);
            }
            StringBuilder tipMessage = new StringBuilder(ScriptLocalization.Get("Map/Backpack/Tips/Gain") + ":\n");
            for (int index = 0; index < gainProps.Count; index++)
            {
                Monster monster = FindPropsByName(gainProps.ElementAt(index).Key);
                // A non-empty GetNotOpenMessage replaces the whole line. Example: moon_cake with
                // num 2 gives a dash, its translated name, x and 2; lines are joined by newlines
                // with none after the last, and a name not in the catalog throws and is logged.
                string message = string.IsNullOrEmpty(monster.GetNotOpenMessage) ? " - " + monster.GetTranslatedName() + " x " + gainProps.ElementAt(index).Value : monster.GetNotOpenMessage;
                tipMessage.Append(message);
                if (index + 1 < gainProps.Count)
                {
                    tipMessage.Append("\n");
                }
            }

            ModalFactory.Instance.ShowTip(tipMessage.ToString(), null, null, TMPro.TextAlignmentOptions.TopLeft);
        }
        catch (Exception e)
        {
            Debug.LogError("CheckGainPropsInfo error" + e);
        }
    }

    /// <summary>
    /// Two urls get a fixed kind for shop grouping; all others keep their server kind.
    /// </summary>
    private static string FilterMonsterKind(Monster monster)
    {
        switch (monster.url)
        {
            case "P_Territory":
                return "terrain_prop";
            case "excavator":
                return "self_prop";
            default:
                return monster.kind;
        }
    }

    private static List<Monster> ProcessServerData(ServerResponse response)
    {
        var newMonsters = new List<Monster>();
        // Every element must be a string-keyed dictionary with id, kind, name, money, level, url
        // and sell_price, or parsing throws; can_be_gifted is set only when present.
        foreach (Dictionary<string, object> item in response.GetListJsonData())
        {
            var monster = new Monster
            {
                id = Convert.ToInt32(item["id"]),
                kind = item["kind"].ToString(),
                name = item["name"].ToString(),
                money = Convert.ToInt32(item["money"]),
                level = Convert.ToInt32(item["level"]),
                url = item["url"].ToString(),
                sell_price = Convert.ToInt32(item["sell_price"])
            };

            if (item.ContainsKey("can_be_gifted"))
            {
                monster.can_be_gifted = Convert.ToBoolean(item["can_be_gifted"]);
            }

            newMonsters.Add(monster);
        }

        return newMonsters;
    }

    private static string GetPropUrlName(string propUrl)
    {
        // Turns path separators into underscores, so a/b becomes a_b.
        return propUrl.Replace('/','_');
    }
}
