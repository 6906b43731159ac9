// Stand-in for the game's server (see GameServer.cs): accounts. Sign-in (password, school group, OpenId), sign-up (account,
// phone), sign-out, account settings (password, locale, merge, basic info) and the seeded users: two players, and in
// course 2 one left in an exam mission, one account made by an IT teacher (to merge or activate) and one missing profile data.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Stubs.Server
{
	public sealed partial class GameServer
	{
		/// <summary>The seeded player: account "student01", password "password1".</summary>
		public const string SeedAccount = "student01", SeedPassword = "password1";

		void Seed()
		{
			var first = AddUser("student01", "password1", "Student One", characterId: 1, lands: "[[0,0,1],[1,0,1],[0,1,3]]");
			first["bag"] = Json("[{\"id\":1,\"count\":2,\"count_in_bag\":2,\"monster_id\":4},{\"id\":2,\"count\":1,\"count_in_bag\":1,\"monster_id\":1}]");
			var second = AddUser("student02", "password2", "Student Two", characterId: 3, lands: "[[5,5,1],[6,5,3],[2,0,1]]");
			second["group"] = "class01";
			first["friends"] = new JsonArray((int)second["gc"]["id"]);
			second["friends"] = new JsonArray((int)first["gc"]["id"]);
			StartExam(InCourse2(AddUser("student04", "password4", "Student Four", characterId: 2)));
			InCourse2(AddUser("student05", "password5", "Student Five", characterId: 4))["need_merge_account"] = true;
			InCourse2(AddUser("student06", "password6", characterId: 5))["user_missing_data"] = Json("{\"nickname\":null,\"grade\":[\"4\",\"5\"]}");
		}

		static JsonObject InCourse2(JsonObject user)
		{
			user["courses"] = new JsonArray(2);
			user["current_course_id"] = 2;
			user["gc"]["course_id"] = 2;
			return user;
		}

		/// <summary>A new account with a game character in course 1 (no character chosen unless characterId is given).</summary>
		public JsonObject AddUser(string account, string password, string nickname = null, int? characterId = null, string lands = null)
		{
			var id = Users.Count + 1;
			var user = new JsonObject
			{
				["id"] = id, ["unique_id"] = $"U{id:D6}", ["account"] = account, ["password"] = password,
				["email"] = $"{account}@school.example", ["language_setting"] = "en", ["nickname"] = nickname ?? account,
				["realname"] = nickname ?? account, ["avatar_url"] = null, ["grade"] = 5, ["current_course_id"] = 1,
				["need_merge_account"] = false, ["user_missing_data"] = new JsonObject(), ["courses"] = new JsonArray(1),
				["friends"] = new JsonArray(), ["bag"] = new JsonArray(), ["received_days"] = 0,
				["lands"] = Json(lands ?? $"[[{3 * id},{-3 * id},1]]"),
				["gc"] = new JsonObject
				{
					["id"] = 100 + id, ["user_id"] = id, ["course_id"] = 1, ["question_source"] = 0, ["exp"] = 0, ["level"] = 1,
					["daily_reward_progress"] = 0, ["dead_times"] = 0, ["problem_solving"] = 0, ["q_point"] = 0,
					["sent_msg_count"] = 0, ["quota"] = 20, ["quota_maximum"] = 30, ["money"] = 1000, ["character_id"] = characterId,
					["cell_id"] = id, ["room_id"] = null, ["current_group_id"] = null, ["novice_protection"] = null,
					["in_holiday_mode"] = false, ["doing_question_sets"] = "", ["pet_info"] = null,
				},
			};
			Users.Add(user);
			return user;
		}

		readonly Dictionary<string, string> SmsCodes = new Dictionary<string, string>();

		static readonly string[] Hidden = { "password", "token", "group", "open_id", "phone", "courses", "friends", "bag", "lands", "gc", "received_days", "doing_sections", "battles_won", "characters" };

		/// <summary>The user as the client reads it (no password, no server-side state).</summary>
		static JsonObject UserView(JsonObject user)
		{
			var view = new JsonObject();
			foreach (var pair in user.Where(p => !Hidden.Contains(p.Key))) view[pair.Key] = pair.Value?.DeepClone();
			view["notify_info"] ??= new JsonArray();
			return view;
		}

		static JsonObject GcView(JsonObject user)
		{
			var gc = user["gc"].DeepClone().AsObject();
			gc["hexagon_occupation"] = user["lands"].AsArray().Count;
			return gc;
		}

		// The client keeps passwords lower-cased after a change (PasswordSetting, AccountMerge): they match in any case.
		static bool SamePassword(JsonObject user, string password) =>
			user["password"] != null && string.Equals((string)user["password"], password, System.StringComparison.OrdinalIgnoreCase);

		static JsonObject SignedIn(Call call, JsonObject user) =>
			new JsonObject { ["token"] = call.StartSession(user), ["user"] = UserView(user), ["gamecharacter"] = GcView(user) };

		JsonObject OpenIdSignIn(Call call, string provider, string id, string name)
		{
			if (string.IsNullOrEmpty(id)) throw new Fail("OPEN_ID001", "Invalid " + provider + " token");
			var key = provider + ":" + id;
			var user = Users.FirstOrDefault(u => (string)u["open_id"] == key);
			if (user == null)
			{
				user = AddUser(provider + (Users.Count + 1), null, string.IsNullOrEmpty(name) ? provider + " user" : name);
				user["open_id"] = key;
			}
			return SignedIn(call, user);
		}

		void AccountRoutes()
		{
			Route("POST", "/api/sign_in", c =>
			{
				var user = FindUser(c["account"]) ?? Users.FirstOrDefault(u => (string)u["phone"] == c["account"]);
				if (user == null || !SamePassword(user, c["password"]))
					throw new Fail("SIGNIN01", "Incorrect account or password");
				if (c["prefix"] != "" && (string)user["group"] != c["prefix"]) throw new Fail("SIGNIN04", "Incorrect group id");
				return SignedIn(c, user);
			}, auth: false);
			Route("POST", "/api/sign_up", c =>
			{
				if (FindUser(c["account"]) != null) throw new Fail("SIGNUP01", "AlreadyTaken");
				if (c["account"].Length < 8 || c["password"].Length < 8) throw new Fail("SIGNUP02", "Account and password need 8 characters");
				return UserView(AddUser(c["account"], c["password"]));
			}, auth: false);
			Route("POST", "/users/sign_up_check", c =>
				FindUser(c["account"]) == null ? new JsonObject() : throw new Fail("SIGNUP01", "AlreadyTaken"), auth: false);
			Route("POST", "/api/users/sign_out_for_app", c =>
			{
				if (c.User != null) c.User["token"] = null;
				return new JsonObject();
			}, auth: false);
			Route("POST", "/api/users/change_password", c =>
			{
				if (!SamePassword(c.User, c["org_password"])) throw new Fail("PASSWORD01", "Original password is incorrect");
				if (c["new_password"].Length < 8) throw new Fail("PASSWORD02", "New password needs 8 characters");
				c.User["password"] = c["new_password"];
				c.User["need_merge_account"] = false; // an account made for the player is activated by its own password
				return new JsonObject();
			});
			Route("POST", "/api/users/update_locale", c =>
			{
				c.User["language_setting"] = c["locale"];
				return new JsonObject();
			});
			Route("POST", "/api/users/merge", c =>
			{
				var old = FindUser(c["account"]);
				// the client shows the message as a key (AccountMerge.HandleMergeException)
				if (c["account"] == "" || c["password"] == "") throw new Fail("INVALID_PARAMETER", "INVALID_PARAMETER");
				if (old == null || old == c.User || !SamePassword(old, c["password"])) throw new Fail("CANT_MERGE", "CANT_MERGE");
				c.User["need_merge_account"] = false;
				return new JsonObject();
			});
			Route("PATCH", "/current_user/basic_info", c =>
			{
				foreach (var pair in (c.Params["user"] as JsonObject ?? new JsonObject()).ToList())
					c.User[pair.Key] = pair.Value?.DeepClone();
				c.User["user_missing_data"] = new JsonObject();
				return new JsonObject();
			});
			Route("PATCH", "/current_user/notifications/new_subscriptions/read", c => new JsonObject());
			Route("POST", "/schools/search", c => Json("[{\"id\":1,\"name\":\"Example Elementary School\"},{\"id\":2,\"name\":\"Example High School\"}]"));
			Route("POST", "/api/valid_user_ip_auth", c => new JsonObject());

			Route("POST", "/api/open_id/facebook/{token}/{id}", c => OpenIdSignIn(c, "facebook", c["id"], null), auth: false);
			Route("POST", "/api/open_id/google", c => OpenIdSignIn(c, "google", c["id_token"], null), auth: false);
			Route("POST", "/api/open_id/apple_id", c => OpenIdSignIn(c, "apple", c["id_token"], null), auth: false);
			Route("POST", "/api/open_id/qq/{token}/{id}/{name}", c => OpenIdSignIn(c, "qq", c["id"], c["name"]), auth: false);
			Route("POST", "/api/open_id/wechat/{token}/{id}", c => OpenIdSignIn(c, "wechat", c["id"], null), auth: false);
			Route("POST", "/api/open_id/tw_edu", c => OpenIdSignIn(c, "tw_edu", c["id_token"], null), auth: false);

			const string phoneVerify = "/api/user/phone_verify/";
			Route("POST", phoneVerify + "check_occupied", c =>
				Users.Any(u => (string)u["phone"] == c["cellphone"]) ? throw new Fail("PHONE01", "PhoneOccupied") : new JsonObject(), auth: false);
			Route("POST", phoneVerify + "send_sms", c =>
			{
				SmsCodes[c["cellphone"]] = "123456";
				return new JsonObject();
			}, auth: false);
			Route("POST", phoneVerify + "verify_sms", c =>
				SmsCodes.TryGetValue(c["cellphone"], out var code) && code == c["code"] ? new JsonObject() : throw new Fail("PHONE02", "IncorrectVerifyCode"), auth: false);
			Route("POST", phoneVerify + "update_password", c =>
			{
				if (!SmsCodes.TryGetValue(c["cellphone"], out var code) || code != c["code"]) throw new Fail("PHONE02", "IncorrectVerifyCode");
				if (c["password"] != c["password_confirm"]) throw new Fail("PHONE03", "PwdNotEqual");
				var user = AddUser("phone" + c["cellphone"], c["password"]);
				user["phone"] = c["cellphone"];
				return UserView(user);
			}, auth: false);
		}
	}
}
