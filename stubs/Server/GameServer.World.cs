// Stand-in for the game's server (see GameServer.cs): the start (translations, app config) and the map-world load chain
// (courses, course parameter, characters, pre-quiz, terrains, monsters, map settings, messages, contents, missions, shop
// items, friends, daily rewards, map refresh, hexagons, pets), answered with small, well-formed data; and the map's own
// calls: land info, course lobby and notices, the IP check, classes, free respawn and holiday mode.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Stubs.Server
{
	public sealed partial class GameServer
	{
		/// <summary>The app config read at start (RemoteServerConfig): newest and oldest allowed version, testers, switches.</summary>
		public JsonObject AppConfig { get; } = Json("""
			{"version":"0.0.0","min_version":"0.0.0","store_url":"","testers":["student01"],"turn_on_video":false,"clear_preferences_version":""}
			""").AsObject();

		static readonly JsonArray Courses = Json("""
			[{"id":1,"is_public":true,"language":"en","school_id":null,"course_code":"GY4LFDN6","course_name":"Math Adventure","description":"Numbers and shapes","position":1,"icon_url":{"url":null},"intro_video_url":{"url":null},"category":0},
			 {"id":2,"is_public":true,"language":"en","school_id":null,"course_code":"TMGQOQS7","course_name":"Science World","description":"Plants and planets","position":2,"icon_url":{"url":null},"intro_video_url":{"url":null},"category":0},
			 {"id":3,"is_public":true,"language":"en","school_id":null,"course_code":"9E4U0N4D","course_name":"English Island","description":"Words and stories","position":3,"icon_url":{"url":null},"intro_video_url":{"url":null},"category":0}]
			""").AsArray();

		static readonly JsonArray Monsters = Json("""
			[{"id":1,"kind":"monster","name":"slime","money":100,"level":1,"url":"slime","sell_price":50,"can_be_gifted":true},
			 {"id":2,"kind":"monster","name":"golem","money":300,"level":2,"url":"golem","sell_price":150,"can_be_gifted":true},
			 {"id":3,"kind":"terrain_prop","name":"P_Territory","money":500,"level":1,"url":"P_Territory","sell_price":250},
			 {"id":4,"kind":"self_prop","name":"P_EnergyPill1","money":200,"level":1,"url":"P_EnergyPill1","sell_price":100},
			 {"id":5,"kind":"attack_prop","name":"bomb","money":400,"level":1,"url":"bomb","sell_price":200},
			 {"id":6,"kind":"material","name":"iron_ore","money":50,"level":1,"url":"iron_ore","sell_price":20},
			 {"id":7,"kind":"defend_prop","name":"shield","money":300,"level":1,"url":"shield","sell_price":150},
			 {"id":8,"kind":"self_prop","name":"junior_high_parachute","money":100,"level":1,"url":"junior_high_parachute","sell_price":0}]
			""").AsArray();

		static readonly int[] ShopItems = { 1, 2, 3, 4, 5, 6, 7, 8 };
		static readonly int[] DailyRewards = { 4, 1, 6, 4, 2, 5, 3 };

		static readonly JsonNode Parameter = Json("""
			{"config":{"enable_save_energy_mode":false,"enable_friend_system":true,"enable_tutorial":false,"with_pet":true,"show_my_classes":true,
			  "show_choose_sections_btn":true,"show_mission_btn":true,"show_detail_answer":true,"show_free_respawnable":true,
			  "respawnable":true,"show_xpt_missions_tab":false,"show_intro_video":false,"colorize_terrain":true,
			  "new_character_select":false,"allow_treasure_signal":false,"is_limit_ip":false,"need_seat_number":false,
			  "grade_question_restricted":false,"celebration_theme":null,"available_time_ranges":null},
			 "audios":{},"videos":{},"contest_type":null}
			""");

		static readonly JsonNode Characters = Json("""
			{"ability_names":["life","recovery","wealth","honor","attack","energy"],
			 "characters":[{"id":1,"key":"antelope","name":"Sophie","race":"antelope","type":"normal","abilities":[1,0,0,0,0,0]},
			   {"id":2,"key":"cat","name":"Kachina","race":"cat","type":"normal","abilities":[0,1,0,0,0,0]},
			   {"id":3,"key":"cheetah","name":"Amir","race":"cheetah","type":"normal","abilities":[0,0,1,0,0,0]},
			   {"id":4,"key":"eagle","name":"Mia","race":"eagle","type":"normal","abilities":[0,0,0,1,0,0]},
			   {"id":5,"key":"lizard","name":"Maro","race":"lizard","type":"normal","abilities":[0,0,0,0,1,0]},
			   {"id":6,"key":"wolf","name":"Baatar","race":"wolf","type":"normal","abilities":[0,0,0,0,0,1]}]}
			""");

		static readonly JsonNode Terrains = Json("""
			[{"id":1,"name":"grass","kind":"normal","max_hp":100,"can_place_monster":true,"tier":1},
			 {"id":2,"name":"ocean","kind":"wild","max_hp":0,"can_place_monster":false,"tier":0},
			 {"id":3,"name":"forest","kind":"normal","max_hp":200,"can_place_monster":true,"tier":2}]
			""");

		static readonly JsonNode MapSettings = Json("""{"top":-1000,"bottom":1000,"left":-1000,"right":1000,"distance":40,"refresh_interval":60}""");

		/// <summary>The EXP a land needs to level up.</summary>
		const int LandMaxExp = 100;

		// The level, HP and EXP of each land that has changed since it was taken (until then: its terrain's tier, full HP, no EXP).
		readonly Dictionary<(int, int), (int Level, int Hp, int Exp)> _landStates = new();

		static readonly JsonNode Translations = Json("""
			{"private_msgs":{"MSGS":{"hello":"Hello!","thanks":"Thank you!","attack":"Watch out, I am coming!"}},
			 "pets":{"names":{"dog":"Dog","cat":"Cat"}},
			 "map":{"hexinfo_explains":{"too_many_messages":"You have sent too many messages today."}},
			 "backpack":{"mon_infos":{"junior_high_parachute":{"confirm_keys":{"use":"Fly to the junior high school lands?"}}}}}
			""");

		// Contents: one publisher > subject > book volume > chapter > two sections.
		static readonly JsonNode Publishers = Json("""[{"id":1,"name":"Example Press","obfuscated_id":"pub1"}]""");
		static readonly JsonNode Subjects = Json("""[{"id":1,"name":"Mathematics","obfuscated_id":"sub1","publisher_id":1}]""");
		static readonly JsonNode BookVolumes = Json("""[{"id":1,"name":"Grade 5 Volume 1","year":2024,"grade":5,"number":1,"obfuscated_id":"bv1","subject_id":1}]""");
		static readonly JsonNode Sections = Json("""
			[{"id":10,"name":"Fractions","number":1,"book_volume_id":1,"finish_ratio":0.5,"sections":[
			  {"id":11,"name":"Adding fractions","number":1,"book_volume_id":1,"finish_ratio":1.0},
			  {"id":12,"name":"Comparing fractions","number":2,"book_volume_id":1,"finish_ratio":0.0}]}]
			""");

		static readonly JsonNode Missions = Json("""
			{"subscribed":false,"subscribing":false,"missions_all_done":false,"courses_with_xpt_mission":[],
			 "missions":[{"id":1,"num_of_finishers":3,"progress":0.0,"name":"Answer five questions","type":"answer","status":"is_new",
			   "category":"world","assigner":"PaGamO","remain_text":"3 days","description":"Answer five questions correctly.",
			   "mission_answer_mode":"default","reward_name":"P_EnergyPill1","remain_rewards":10,"finish_count":0,"total_count":5}]}
			""");

		// The classes a player joins by code (seat numbers 1-40).
		static readonly JsonArray Groups = Json("""
			[{"id":1,"code":"CLASS5A","name":"Class 5A","leaders_name":["Ms. Lee"]},{"id":2,"code":"CLASS5B","name":"Class 5B","leaders_name":["Mr. Tan"]}]
			""").AsArray();

		static JsonArray JoinedGroups(JsonObject user) => (user["joined_groups"] ??= new JsonArray()).AsArray();

		int RankOf(JsonObject user, Func<JsonObject, int> score) => Users.Count(u => score(u) > score(user)) + 1;

		JsonObject LandOwnerOf(int x, int y) => Users.FirstOrDefault(u => u["lands"].AsArray().Any(l => (int)l[0] == x && (int)l[1] == y));

		static JsonNode TerrainOf(JsonNode land) => Terrains.AsArray().First(t => (int)t["id"] == (land == null ? 2 : (int)land[2]));

		(int Level, int Hp, int Exp) LandState(int x, int y, JsonNode terrain) =>
			_landStates.TryGetValue((x, y), out var state) ? state : ((int)terrain["tier"], (int)terrain["max_hp"], 0);

		// The map settings, centred on the user's first land (0, 0 without one).
		static JsonNode MapSettingsOf(JsonObject user)
		{
			var settings = MapSettings.DeepClone();
			var land = user["lands"].AsArray().FirstOrDefault();
			settings["center_cell_x"] = land == null ? 0 : (int)land[0];
			settings["center_cell_y"] = land == null ? 0 : (int)land[1];
			return settings;
		}

		JsonObject UserByGc(int gcId) => Users.FirstOrDefault(u => (int)u["gc"]["id"] == gcId);

		JsonArray CoursesOf(JsonObject user) =>
			new JsonArray(Courses.Where(c => user["courses"].AsArray().Any(id => (int)id == (int)c["id"])).Select(c => c.DeepClone()).ToArray());

		// Map hexagon groups: [[gcId, cellId, characterId], [[hx, hy, terrainId, status], ...]]; status 4 = the caller's own land.
		JsonArray HexagonGroups(JsonObject caller, Func<int, int, bool> inView)
		{
			var groups = new JsonArray();
			foreach (var user in Users)
			{
				var gc = user["gc"];
				var hexes = user["lands"].AsArray().Where(l => inView((int)l[0], (int)l[1]))
					.Select(l => (JsonNode)new JsonArray((int)l[0], (int)l[1], (int)l[2], user == caller ? 4 : 0)).ToArray();
				if (hexes.Length > 0)
					groups.Add(new JsonArray(new JsonArray((int)gc["id"], (int)gc["cell_id"], (int?)gc["character_id"] ?? 0), new JsonArray(hexes)));
			}
			return groups;
		}

		void WorldRoutes()
		{
			Route("POST", "/api/application/translations", c => new JsonObject { ["language"] = c["locale"], ["data"] = Translations.DeepClone() }, auth: false);
			Route("GET", "/api/app_config", c => AppConfig.DeepClone(), auth: false);

			Route("POST", "/api/courses_lobby/courses", c => new JsonObject { ["public_courses"] = Courses.DeepClone(), ["own_courses"] = CoursesOf(c.User) });
			Route("POST", "/api/courses_lobby/course_info/{code}", c =>
				Courses.FirstOrDefault(x => (string)x["course_code"] == c["code"])?.DeepClone() ?? throw new Fail("COURSE001", "Course not found"));
			Route("POST", "/api/courses_lobby/enroll_course", c =>
			{
				var course = Courses.FirstOrDefault(x => (string)x["course_code"] == c["course_code"]) ?? throw new Fail("ENROLL_COURSE001", "Course not found");
				if (c.User["courses"].AsArray().Any(id => (int)id == (int)course["id"])) throw new Fail("ENROLL_COURSE005", "You have joined this course");
				c.User["courses"].AsArray().Add((int)course["id"]);
				c.User["current_course_id"] = (int)course["id"];
				c.Gc["course_id"] = (int)course["id"];
				return new JsonObject();
			});
			Route("POST", "/api/courses/switch_course/{id}", c =>
			{
				if (!c.User["courses"].AsArray().Any(id => (int)id == c.Int("id"))) throw new Fail("COURSE002", "You have not joined this course");
				c.User["current_course_id"] = c.Int("id");
				c.Gc["course_id"] = c.Int("id");
				return new JsonObject();
			});
			// The IP check of an IP-limited course: a user whose "ip_allowed" is false (set by a test) is outside the school.
			Route("POST", "/api/valid_user_ip_auth", c => (bool?)c.User["ip_allowed"] == false ? throw new Fail("IP_AUTH001", "INVALID") : new JsonObject());
			// Course notices (the user's "notify_info", given at sign-in): read ones are dropped.
			Route("PATCH", "/current_user/notifications/new_subscriptions/read", c =>
			{
				var slugs = (c.Params["slugs"] as JsonArray ?? new JsonArray()).Select(s => (string)s).ToList();
				if (c.User["notify_info"] is JsonArray notices)
					foreach (var notice in notices.Where(n => slugs.Contains((string)n["data"]["slug"])).ToList()) notices.Remove(notice);
				return new JsonObject();
			});
			// A user's "course_config" (set by a test) overrides the course's switches.
			Route("GET", "/api/v2/parameter", c =>
			{
				var parameter = Parameter.DeepClone();
				foreach (var pair in (c.User["course_config"] as JsonObject ?? new JsonObject()).ToList()) parameter["config"][pair.Key] = pair.Value?.DeepClone();
				return parameter;
			});

			Route("POST", "/api/gamecharacters/characters", c => Characters.DeepClone());
			Route("POST", "/api/gamecharacters/choose_character/{id}", c =>
			{
				if (c.Gc["character_id"] != null) throw new Fail("GENERAL005", "Character already chosen");
				c.Gc["character_id"] = c.Int("id");
				return new JsonObject();
			});
			Route("POST", "/api/gamecharacters/daily_rewards", c => new JsonObject
			{
				["received_count"] = (int)c.User["received_days"], ["current_day_count"] = (int)c.User["received_days"] + 1,
				["has_received_today"] = RewardedToday.Contains(c.User), ["course_rewards"] = new JsonArray(DailyRewards.Select(id => (JsonNode)id).ToArray()),
			});
			Route("POST", "/users/personal_information.json", c =>
			{
				var user = UserByGc(c.Int("gc_id")) ?? throw new Fail("USER001", "No such player");
				var gc = GcView(user);
				var isFriend = c.User["friends"].AsArray().Any(id => (int)id == (int)gc["id"]);
				return new JsonObject
				{
					["user"] = new JsonObject { ["nickname"] = (string)user["nickname"], ["photo_url"] = null },
					["gamecharacter"] = new JsonObject
					{
						["character_id"] = gc["character_id"]?.DeepClone(), ["exp"] = gc["exp"].DeepClone(), ["hexagons_count"] = gc["hexagon_occupation"].DeepClone(),
						["level"] = gc["level"].DeepClone(), ["money"] = gc["money"].DeepClone(), ["problem_solving"] = gc["problem_solving"].DeepClone(),
						["invited_status"] = new JsonObject { ["invited"] = false, ["is_friend"] = isFriend },
						["normal_rank_hexagon"] = RankOf(user, u => u["lands"].AsArray().Count), ["normal_rank_problem"] = RankOf(user, u => (int)u["gc"]["problem_solving"]),
					},
				};
			});

			Route("POST", "/api/gamecharacters/joined_groups", c => new JsonArray(Groups.Where(g => JoinedGroups(c.User).Any(id => (int)id == (int)g["id"]))
				.Select(g => (JsonNode)new JsonObject { ["id"] = g["id"].DeepClone(), ["name"] = g["name"].DeepClone(), ["leaders_name"] = g["leaders_name"].DeepClone() }).ToArray()));
			Route("POST", "/api/gamecharacters/join_group/{code}/{seat}", c =>
			{
				var group = Groups.FirstOrDefault(g => (string)g["code"] == c["code"].ToUpperInvariant()) ?? throw new Fail("JOIN_GROUP001", "WRONG_CLASSCODE_MESSAGE");
				var needSeat = (bool)(c.User["course_config"]?["need_seat_number"] ?? Parameter["config"]["need_seat_number"]);
				if (needSeat && (!int.TryParse(c["seat"], out var seat) || seat < 1 || seat > 40)) throw new Fail("JOIN_GROUP002", "WRONG_SEAT_NUMBER");
				if (JoinedGroups(c.User).Any(id => (int)id == (int)group["id"])) throw new Fail("JOIN_GROUP003", "YOU_HAD_JOINED_CLASS");
				JoinedGroups(c.User).Add((int)group["id"]);
				return new JsonObject();
			});
			// Free respawn: the lands are given up for one new land away from the others.
			Route("POST", "/gamecharacters/free_respawn", c =>
			{
				var id = (int)c.User["id"];
				c.User["lands"] = new JsonArray(new JsonArray(-4 * id, 4 * id, 1));
				return new JsonObject();
			});
			Route("POST", "/api/gamecharacters/holiday_mode_info", c => new JsonObject { ["enable"] = (bool)c.Gc["in_holiday_mode"] });
			Route("POST", "/gamecharacters/holiday_mode", c =>
			{
				c.Gc["in_holiday_mode"] = true;
				return new JsonObject();
			});

			Route("POST", "/api/map/terrains", c => Terrains.DeepClone());
			Route("POST", "/api/map/monsters", c => Monsters.DeepClone());
			Route("POST", "/api/map/settings", c => MapSettingsOf(c.User));
			Route("POST", "/api/map/hexagons", c =>
			{
				var columns = (c.Params["col_array"] as JsonObject ?? new JsonObject()).Select(p => p.Value).ToList();
				return HexagonGroups(c.User, (x, y) => columns.Any(col =>
					int.Parse(col["x"].ToString()) == x && int.Parse(col["y1"].ToString()) <= y && y <= int.Parse(col["y2"].ToString())));
			});
			Route("POST", "/api/map/refresh", c =>
			{
				var gc = c.Gc;
				return new JsonObject
				{
					["gc_data"] = new JsonObject
					{
						["level"] = gc["level"].DeepClone(), ["exp"] = gc["exp"].DeepClone(), ["quota"] = gc["quota"].DeepClone(),
						["money"] = gc["money"].DeepClone(), ["in_holiday_mode"] = gc["in_holiday_mode"].DeepClone(), ["room_id"] = gc["room_id"]?.DeepClone() ?? 0, ["novice_protection"] = 0,
					},
					["left_gift_quota"] = 5,
					["hexagon_change"] = HexagonGroups(c.User, (x, y) => true),
					["map_setting"] = MapSettingsOf(c.User),
					["static_messages"] = new JsonArray(),
					["backpackitems"] = new JsonArray(c.User["bag"].AsArray().Select(item =>
					{
						var row = item.DeepClone();
						row["gamecharacter_id"] = gc["id"].DeepClone();
						return row;
					}).ToArray()),
				};
			});

			Route("POST", "/api/v2/map/hexagon_info", c =>
			{
				int x = c.Int("x"), y = c.Int("y");
				var owner = LandOwnerOf(x, y);
				var land = owner?["lands"].AsArray().First(l => (int)l[0] == x && (int)l[1] == y);
				var terrain = TerrainOf(land);
				var state = LandState(x, y, terrain);
				var mine = owner != null && owner == c.User;
				return new JsonObject
				{
					["max_exp"] = LandMaxExp, ["current_exp"] = state.Exp, ["max_hp"] = terrain["max_hp"].DeepClone(), ["current_hp"] = state.Hp,
					["level"] = state.Level, ["is_wild"] = owner == null, ["owner_id"] = (int?)owner?["id"] ?? 0,
					["owner_gc_id"] = (int?)owner?["gc"]["id"] ?? 0, ["owner_nickname"] = (string)owner?["nickname"], ["team_name"] = null,
					["cant_fight_status"] = mine ? "own_land" : null, ["cant_train_status"] = mine ? null : "not_own_land",
					["monster_list"] = new JsonArray((land?.AsArray().Skip(3) ?? Enumerable.Empty<JsonNode>()).Select((id, i) =>
					{
						var monster = Monsters.First(m => (int)m["id"] == (int)id);
						return (JsonNode)new JsonObject { ["id"] = (int)id, ["hm_id"] = i + 1, ["url"] = monster["url"].DeepClone(),
							["name"] = monster["name"].DeepClone(), ["level"] = monster["level"].DeepClone() };
					}).ToArray()),
				};
			});
			Route("GET", "/api/map/hexagon/{hx}/{hy}", c => HexagonGroups(c.User, (x, y) => x == c.Int("hx") && y == c.Int("hy")));

			Route("GET", "/api/messages", c => new JsonObject
			{
				["last_check_timestamp"] = "2024-01-01T00:00:00", ["public_msgs"] = new JsonArray(), ["private_msgs"] = new JsonArray(), ["group_msgs"] = new JsonArray(),
			});

			Route("POST", "/api/contents/doing_sections", c =>
				new JsonArray(Sections[0]["sections"].AsArray().Where(s => (c.User["doing_sections"] ?? Json("[11]")).AsArray().Any(id => (int)id == (int)s["id"]))
					.Select(s => (JsonNode)new JsonObject { ["id"] = s["id"].DeepClone(), ["name"] = s["name"].DeepClone(), ["number"] = s["number"].DeepClone(), ["source"] = "book", ["grade"] = 5 }).ToArray()));
			Route("POST", "/api/contents/update_doing_sections", c =>
			{
				c.User["doing_sections"] = Json(c["section_ids"] == "" ? "[]" : c["section_ids"]);
				return new JsonObject();
			});
			Route("POST", "/api/contents/own_book_contents", c => Json("""["Publisher_1","Subject_1","BookVolume_1"]"""));
			Route("GET", "/api/contents/publishers", c => Publishers.DeepClone());
			Route("GET", "/api/contents/publishers/{id}/subjects", c => c["id"] == "pub1" ? Subjects.DeepClone() : new JsonArray());
			Route("GET", "/api/contents/subjects/{id}/book_volumes", c => c["id"] == "sub1" ? BookVolumes.DeepClone() : new JsonArray());
			Route("GET", "/api/contents/book_volumes/{id}/sections", c => c["id"] == "bv1" ? Sections.DeepClone() : new JsonArray());

			Route("POST", "/mission", c => Missions.DeepClone());

			Route("POST", "/api/backpack/shop_items", c => new JsonArray(Monsters.Where(m => ShopItems.Contains((int)m["id"])).Select(m => m.DeepClone()).ToArray()));
			Route("POST", "/api/backpack/monster_translations", c => new JsonArray(Monsters.Select(m =>
			{
				var name = (string)m["name"];
				JsonNode Text() => new JsonObject { ["name"] = name, ["desc"] = name + ": a useful item.", ["feature"] = name, ["pop_msg"] = name + "!" };
				return (JsonNode)new JsonObject { ["id"] = m["id"].DeepClone(), ["en"] = Text(), ["zh-TW"] = Text(), ["zh-CN"] = Text() };
			}).ToArray()));

			Route("GET", "/friends/get_data", c =>
			{
				var friends = c.User["friends"].AsArray().Select(id => UserByGc((int)id)).Where(u => u != null).Select(u => (JsonNode)new JsonObject
				{
					["id"] = u["gc"]["id"].DeepClone(), ["level"] = u["gc"]["level"].DeepClone(), ["nickname"] = (string)u["nickname"], ["e_to_self"] = false,
					["e_to_gc"] = false, ["updated_at"] = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ["profile_pic"] = null, ["invited"] = false,
					["is_request"] = false, ["send_me"] = false,
				});
				return new JsonObject
				{
					["gc_give_e"] = 0, ["friend_request?"] = false, ["limit"] = new JsonObject { ["friend"] = 50, ["energy"] = 10 },
					["request_info"] = new JsonArray(), ["friends_info"] = new JsonArray(friends.ToArray()),
				};
			});

			Route("GET", "/gc/pets", c => Json("""{"pets":[{"key":"dog"},{"key":"cat"}]}"""));
			Route("POST", "/gc/pets", c =>
			{
				c.Gc["pet_info"] = new JsonObject { ["name"] = c["key"] };
				return new JsonObject { ["pet_info"] = c.Gc["pet_info"].DeepClone() };
			});
		}
	}
}
