// Stand-in for the game's server (see GameServer.cs): items. The bag (buy, sell, use, place, take a monster back), the
// forge's recipes and crafting, the daily reward and gifts; the money and the bag are kept, so each change shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Stubs.Server
{
	public sealed partial class GameServer
	{
		/// <summary>Recipes: P_Territory from 2 iron ore (level 1), a shield from 3 iron ore and a bomb (level 2).</summary>
		static readonly JsonArray Recipes = Json("""
			[{"id":1,"need_money":100,"need_level":1,"result_prop_id":3,"materials":[{"prop_id":6,"number":2}]},
			 {"id":2,"need_money":200,"need_level":2,"result_prop_id":7,"materials":[{"prop_id":6,"number":3},{"prop_id":5,"number":1}]}]
			""").AsArray();

		const int CraftExp = 50, ExpPerLevel = 100, GiftLimit = 5;

		/// <summary>Who has collected today's reward; each one's forge experience.</summary>
		readonly HashSet<JsonObject> RewardedToday = new HashSet<JsonObject>();
		readonly Dictionary<JsonObject, int> CraftingExp = new Dictionary<JsonObject, int>();

		static JsonObject MonsterById(int id) =>
			(JsonObject)Monsters.FirstOrDefault(m => (int)m["id"] == id) ?? throw new Fail("BACKPACK_002", "No such item");

		static int CountInBag(JsonObject user, int monsterId) =>
			(int?)user["bag"].AsArray().FirstOrDefault(i => (int)i["monster_id"] == monsterId)?["count_in_bag"] ?? 0;

		/// <summary>Adds (or, negative, takes) items; returns the new count in the bag.</summary>
		static int AddToBag(JsonObject user, int monsterId, int amount)
		{
			var bag = user["bag"].AsArray();
			var row = bag.FirstOrDefault(i => (int)i["monster_id"] == monsterId);
			if (row == null)
			{
				row = new JsonObject { ["id"] = bag.Select(i => (int)i["id"]).DefaultIfEmpty(0).Max() + 1, ["count"] = 0, ["count_in_bag"] = 0, ["monster_id"] = monsterId };
				bag.Add(row);
			}
			var count = (int)row["count_in_bag"] + amount;
			if (count < 0) throw new Fail("BACKPACK_003", "Not enough items in the bag");
			row["count_in_bag"] = count;
			row["count"] = Math.Max((int)row["count"], count);
			return count;
		}

		static int Money(Call c) => (int)c.Gc["money"];

		static void Pay(Call c, int amount)
		{
			if (amount > Money(c)) throw new Fail("BACKPACK_004", "Not enough money");
			c.Gc["money"] = Money(c) - amount;
		}

		JsonObject CraftingInfo(JsonObject user)
		{
			var exp = CraftingExp.TryGetValue(user, out var e) ? e : 0;
			return new JsonObject { ["level"] = 1 + exp / ExpPerLevel, ["exp"] = exp % ExpPerLevel, ["next_exp"] = ExpPerLevel };
		}

		JsonArray OwnLand(Call c, int x, int y) =>
			c.User["lands"].AsArray().FirstOrDefault(l => (int)l[0] == x && (int)l[1] == y)?.AsArray()
			?? throw new Fail("BACKPACK_005", "This land is not yours");

		partial void ItemRoutes()
		{
			Route("POST", "/api/backpack/buy_items", c =>
			{
				var item = MonsterById(c.Int("monster_id"));
				if (!ShopItems.Contains((int)item["id"])) throw new Fail("BACKPACK_006", "This item is not for sale");
				if (c.Int("amount") < 1) throw new Fail("BACKPACK_007", "Choose an amount");
				Pay(c, (int)item["money"] * c.Int("amount"));
				return new JsonObject { ["count_in_bag"] = AddToBag(c.User, c.Int("monster_id"), c.Int("amount")) };
			});
			Route("POST", "/api/backpack/sell_items", c =>
			{
				var item = MonsterById(c.Int("monster_id"));
				if (c.Int("amount") < 1 || (int)item["sell_price"] <= 0) throw new Fail("BACKPACK_008", "This item cannot be sold");
				var count = AddToBag(c.User, c.Int("monster_id"), -c.Int("amount"));
				c.Gc["money"] = Money(c) + (int)item["sell_price"] * c.Int("amount");
				return new JsonObject { ["gc_monster"] = new JsonObject { ["count_in_bag"] = count } };
			});
			// A self prop: energy pills give 5 energy each.
			Route("POST", "/api/backpack/use_items", c =>
			{
				var item = MonsterById(c.Int("monster_id"));
				var quantity = Math.Max(1, c.Int("quantity"));
				AddToBag(c.User, (int)item["id"], -quantity);
				var quota = ((string)item["name"]).StartsWith("P_EnergyPill") ? 5 * quantity : 0;
				c.Gc["quota"] = (int)c.Gc["quota"] + quota;
				return new JsonObject { ["gain_quota"] = quota };
			});
			// A monster goes onto one's own land (the land row keeps its monsters after [x, y, terrain]); a prop is spent there.
			Route("POST", "/api/backpack/place_item", c =>
			{
				var item = MonsterById(c.Int("monster_id"));
				if ((string)item["kind"] == "monster") OwnLand(c, c.Int("x"), c.Int("y")).Add((int)item["id"]);
				AddToBag(c.User, (int)item["id"], -1);
				return new JsonObject { ["x"] = c.Int("x"), ["y"] = c.Int("y") };
			});
			Route("POST", "/api/backpack/take_back_monster", c =>
			{
				var land = OwnLand(c, c.Int("x"), c.Int("y"));
				var monster = land.Skip(3).FirstOrDefault(m => (int)m == c.Int("monster_id")) ?? throw new Fail("BACKPACK_009", "No such monster on this land");
				land.Remove(monster);
				return new JsonObject { ["count_in_bag"] = AddToBag(c.User, c.Int("monster_id"), 1) };
			});

			Route("GET", "/crafting/recipes", c => new JsonObject { ["gc_crafting_info"] = CraftingInfo(c.User), ["recipes"] = Recipes.DeepClone() });
			Route("POST", "/crafting/recipes/{id}/craft", c =>
			{
				var recipe = Recipes.FirstOrDefault(r => (int)r["id"] == c.Int("id")) ?? throw new Fail("CRAFTING001", "No such recipe");
				if ((int)CraftingInfo(c.User)["level"] < (int)recipe["need_level"]) throw new Fail("CRAFTING002", "Your forge level is too low");
				var materials = recipe["materials"].AsArray();
				if (materials.Any(m => CountInBag(c.User, (int)m["prop_id"]) < (int)m["number"])) throw new Fail("CRAFTING003", "Not enough materials");
				Pay(c, (int)recipe["need_money"]);
				var props = new JsonArray();
				foreach (var m in materials) props.Add(new JsonArray((int)m["prop_id"], 0, AddToBag(c.User, (int)m["prop_id"], -(int)m["number"])));
				var result = (int)recipe["result_prop_id"];
				props.Add(new JsonArray(result, 0, AddToBag(c.User, result, 1)));
				CraftingExp[c.User] = (CraftingExp.TryGetValue(c.User, out var exp) ? exp : 0) + CraftExp;
				return new JsonObject { ["gc_crafting_info"] = CraftingInfo(c.User), ["money_info"] = new JsonArray(Money(c)), ["props"] = props };
			});

			// Today's reward is the next one of the course's row of rewards, once a day.
			Route("POST", "/gamecharacters/get_daily_reward.json", c =>
			{
				if (!RewardedToday.Add(c.User)) throw new Fail("DAILY_REWARD001", "You have collected today's reward");
				var day = (int)c.User["received_days"];
				AddToBag(c.User, DailyRewards[day % DailyRewards.Length], 1);
				c.User["received_days"] = day + 1;
				return new JsonObject();
			});
			Route("POST", "/gamecharacters/send_gift", c =>
			{
				var friend = UserByGc(c.Int("target"));
				if (friend == null || !c.User["friends"].AsArray().Any(id => (int)id == c.Int("target"))) throw new Fail("not_friend", "Not a friend");
				if (c.Int("quantity") < 1 || c.Int("quantity") > GiftLimit) throw new Fail("reach_limit", "Too many gifts");
				if ((bool?)MonsterById(c.Int("mid"))["can_be_gifted"] != true) throw new Fail("cannot_be_gifted", "This item cannot be given");
				AddToBag(c.User, c.Int("mid"), -c.Int("quantity"));
				AddToBag(friend, c.Int("mid"), c.Int("quantity"));
				return new JsonObject();
			});
		}
	}
}
