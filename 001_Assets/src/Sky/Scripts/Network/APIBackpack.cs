/*
 * Builds the backpack requests without sending them. Each url is the host, then /api/backpack,
 * then the action. Except the two lists, each body comes from ItemData: monster_id plus one named
 * value. The constructor's defaults apply, so each request is a POST that asks for the token.
 */
using System.Collections.Generic;

public static class APIBackpack
{
    private static string Module
    {
        get
        {
            // Read on every call, so a changed ServerDef.Host affects every request built
            // afterwards.
            return $"{ServerDef.Host}/api/backpack";
        }
    }

    public static ValderixRequest ShopItems()
    {
        return new ValderixRequest($"{Module}/shop_items");
    }

    public static ValderixRequest MonsterTranslations()
    {
        return new ValderixRequest($"{Module}/monster_translations");
    }

    public static ValderixRequest BuyItems(int monsterId, int amount)
    {
        return new ValderixRequest($"{Module}/buy_items", ItemData(monsterId, "amount", amount));
    }

    public static ValderixRequest SellItems(int monsterId, int amount)
    {
        return new ValderixRequest($"{Module}/sell_items", ItemData(monsterId, "amount", amount));
    }

    /// <summary>
    /// Use sends its count under quantity, while buy and sell send it under amount.
    /// </summary>
    public static ValderixRequest UseItems(int monsterId, int quantity)
    {
        return new ValderixRequest($"{Module}/use_items", ItemData(monsterId, "quantity", quantity));
    }

    public static ValderixRequest PlaceItem(int monsterId, HexCoord place, HexCoord target, int zid)
    {
        // The body starts with monster_id and zid; the place coordinates are cast to int.
        var data = ItemData(monsterId, "zid", zid);
        data.Add("x", (int) place.x);
        data.Add("y", (int) place.y);
        // Target coordinates go into the body only when a target is given; a null target leaves
        // them out.
        if (target != null)
        {
            data.Add("target_x", (int) target.x);
            data.Add("target_y", (int) target.y);
        }

        return new ValderixRequest($"{Module}/place_item", data);
    }

    public static ValderixRequest TakeBackMonster(int monsterId, HexCoord hexCoord)
    {
        var data = ItemData(monsterId, "x", (int) hexCoord.x);
        data.Add("y", (int) hexCoord.y);
        return new ValderixRequest($"{Module}/take_back_monster", data);
    }

    private static Dictionary<string, object> ItemData(int monsterId, string key, int value)
    {
        return new Dictionary<string, object>
        {
            {"monster_id", monsterId},
            {key, value}
        };
    }
}
