// Stand-in for the game's server (see GameServer.cs): friends (requests, search, energy, unfriend, position), the message
// centre (public/private/group messages, delete, preset messages with a daily quota per receiver), rankings of the course
// (territory, problem solving, contest), missions (start, pause, finish for the reward; the progress counted from the
// lands held, the questions answered right and the battles won) and the contest course (course 4: its time range, live
// ranks, result and podium).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Stubs.Server
{
	public sealed partial class GameServer
	{
		/// <summary>The contest course (not listed; joined by the code "CONTEST1"): its parameter carries contest rules.</summary>
		public const int ContestCourseId = 4;
		/// <summary>The contest course starts this long after a player first enters it, and lasts ContestLasts.</summary>
		public TimeSpan ContestStartsIn { get; set; } = TimeSpan.FromSeconds(30);
		public TimeSpan ContestLasts { get; set; } = TimeSpan.FromMinutes(1);
		DateTimeOffset? _contestStart;
		DateTimeOffset ContestEnd => _contestStart.Value + ContestLasts;
		/// <summary>Preset messages one player may send to another per day.</summary>
		public int MessageQuota { get; set; } = 3;
		// Messages every player of a course sees.
		static readonly JsonArray PublicMessages = Json("""
			[{"id":1,"title":"Welcome to PaGamO!","content":"Conquer lands by answering questions.","created_at":"2024-06-01T08:00:00","course_id":1,"release_time":"2024-06-01T08:00:00"}]
			""").AsArray();

		// What a player's social life adds to the account: invitations sent, energy given and received, messages, missions.
		sealed class Social
		{
			public readonly List<int> Invites = new List<int>(), EnergySent = new List<int>(), EnergyIn = new List<int>();
			public readonly Dictionary<int, int> Quota = new Dictionary<int, int>();
			public JsonArray Messages, Missions;
		}

		readonly Dictionary<JsonObject, Social> _social = new Dictionary<JsonObject, Social>();
		int _lastMessageId = 100;

		// Besides the course's missions: one to hold lands (done by the seeded player) and one to win battles.
		static readonly JsonNode MoreMissions = Json("""
			[{"id":2,"num_of_finishers":7,"name":"Own three lands","type":"territory","status":"suspend","category":"world",
			 "assigner":"PaGamO","remain_text":"5 days","description":"Hold three lands at once.","mission_answer_mode":"default",
			 "reward_name":"P_EnergyPill1","remain_rewards":5,"total_count":3},
			 {"id":3,"num_of_finishers":0,"name":"Win two battles","type":"attack","status":"is_new","category":"world",
			 "assigner":"PaGamO","remain_text":"7 days","description":"Take two lands from other players.","mission_answer_mode":"default",
			 "reward_name":null,"total_count":2}]
			""");

		static readonly string[] PresetMessages = { "hello", "thanks", "attack" };

		Social SocialOf(JsonObject user)
		{
			if (_social.TryGetValue(user, out var s)) return s;
			s = _social[user] = new Social { Missions = new JsonArray(Missions["missions"].AsArray().Concat(MoreMissions.AsArray()).Select(m => m.DeepClone()).ToArray()) };
			s.Messages = new JsonArray(PrivateMessage(null, user, "Your adventure begins", "Your first lands are waiting for you on the map."));
			return s;
		}

		static int GcId(JsonObject user) => (int)user["gc"]["id"];

		bool IsFriend(JsonObject user, int gcId) => user["friends"].AsArray().Any(id => (int)id == gcId);

		JsonObject Target(Call c, string key = "gc_id") => UserByGc(c.Int(key)) ?? throw new Fail("FRIEND001", "No such player");

		// A player as the friends screens list them.
		JsonNode FriendView(JsonObject me, JsonObject other)
		{
			var id = GcId(other);
			return new JsonObject
			{
				["id"] = id, ["level"] = other["gc"]["level"].DeepClone(), ["nickname"] = (string)other["nickname"],
				["e_to_self"] = SocialOf(me).EnergyIn.Contains(id), ["e_to_gc"] = SocialOf(me).EnergySent.Contains(id),
				["updated_at"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ["profile_pic"] = null,
				["invited"] = SocialOf(me).Invites.Contains(id), ["is_request"] = SocialOf(other).Invites.Contains(GcId(me)), ["send_me"] = SocialOf(me).EnergyIn.Contains(id),
			};
		}

		static void Unlink(JsonObject a, JsonObject b)
		{
			a["friends"].AsArray().Where(id => (int)id == GcId(b)).ToList().ForEach(id => a["friends"].AsArray().Remove(id));
			b["friends"].AsArray().Where(id => (int)id == GcId(a)).ToList().ForEach(id => b["friends"].AsArray().Remove(id));
		}

		JsonNode PrivateMessage(JsonObject sender, JsonObject receiver, string title, string content) => new JsonObject
		{
			["id"] = ++_lastMessageId, ["title"] = title, ["content"] = content, ["created_at"] = DateTime.Now.ToString("s"), ["viewed"] = false,
			["sender_gc_id"] = sender == null ? null : GcId(sender), ["reciever_gc_id"] = GcId(receiver),
			["title_params"] = sender == null ? null : $"{{sender_name:{sender["nickname"]}}}", ["content_params"] = null,
		};

		int QuotaLeft(JsonObject sender, int receiverGcId) => SocialOf(sender).Quota.TryGetValue(receiverGcId, out var left) ? left : MessageQuota;

		// The world's rank list: the top ten and the five around the caller, by the score each kind counts.
		JsonArray Ranking(Call c, Func<JsonObject, int> score, IEnumerable<JsonObject> players)
		{
			var ranked = players.OrderByDescending(score).Select((u, i) => (User: u, Node: (JsonNode)new JsonObject
			{
				["gamecharacter_id"] = GcId(u), ["number"] = score(u), ["rank"] = i + 1, ["nickname"] = (string)u["nickname"],
			})).ToList();
			var self = Math.Max(0, ranked.FindIndex(r => r.User == c.User));
			JsonArray Nodes(IEnumerable<(JsonObject User, JsonNode Node)> rows) => new JsonArray(rows.Select(r => r.Node.DeepClone()).ToArray());
			return new JsonArray(new JsonObject { ["name"] = "World", ["topten"] = Nodes(ranked.Take(10)), ["near"] = Nodes(ranked.Skip(Math.Max(0, self - 2)).Take(5)) });
		}

		IEnumerable<JsonObject> InCourse(int courseId) => Users.Where(u => (int)u["current_course_id"] == courseId);

		IEnumerable<JsonObject> Contestants => InCourse(ContestCourseId);

		static double JsonNumber(JsonNode value) => double.Parse(value.ToJsonString(), System.Globalization.CultureInfo.InvariantCulture);

		static int LandCount(JsonObject u) => u["lands"].AsArray().Count;

		Func<Call, JsonNode> HandlerOf(string verb, string path) =>
			_routes.First(r => r.Verb == verb && string.Join("/", r.Segments) == path).Handler;

		partial void SocialRoutes()
		{
			if (Courses.All(x => (int)x["id"] != ContestCourseId))
				Courses.Add(Json("""{"id":4,"is_public":false,"language":"en","school_id":null,"course_code":"CONTEST1","course_name":"Math Cup","description":"A timed contest","position":4,"icon_url":{"url":null},"intro_video_url":{"url":null},"category":0}"""));

			// Friends.
			Route("GET", "/friends/get_data", c => new JsonObject
			{
				["gc_give_e"] = SocialOf(c.User).EnergySent.Count, ["friend_request?"] = Users.Any(u => SocialOf(u).Invites.Contains(GcId(c.User))),
				["limit"] = new JsonObject { ["friend"] = 50, ["energy"] = 10 },
				["request_info"] = new JsonArray(Users.Where(u => SocialOf(u).Invites.Contains(GcId(c.User))).Select(u => FriendView(c.User, u)).ToArray()),
				["friends_info"] = new JsonArray(c.User["friends"].AsArray().Select(id => UserByGc((int)id)).Where(u => u != null).Select(u => FriendView(c.User, u)).ToArray()),
			});
			Route("GET", "/friends/search", c => new JsonArray(Users.Where(u => u != c.User && c["words"] != ""
				&& ((string)u["nickname"]).Contains(c["words"], StringComparison.OrdinalIgnoreCase)).Select(u => FriendView(c.User, u)).ToArray()));
			Route("PUT", "/friends/send_invitation", c =>
			{
				var other = Target(c);
				if (other == c.User || IsFriend(c.User, GcId(other))) throw new Fail("FRIEND002", "already_friends");
				if (!SocialOf(c.User).Invites.Contains(GcId(other))) SocialOf(c.User).Invites.Add(GcId(other));
				return new JsonObject();
			});
			Route("PUT", "/friends/cancel_invitation", c =>
			{
				SocialOf(c.User).Invites.Remove(GcId(Target(c)));
				return new JsonObject();
			});
			Route("PUT", "/friends/agree_invitation", c =>
			{
				var other = Target(c);
				if (!SocialOf(other).Invites.Remove(GcId(c.User))) throw new Fail("FRIEND003", "invitation_not_found");
				SocialOf(c.User).Invites.Remove(GcId(other));
				c.User["friends"].AsArray().Add(GcId(other));
				other["friends"].AsArray().Add(GcId(c.User));
				return new JsonObject();
			});
			Route("PUT", "/friends/refuse_invitation", c =>
			{
				SocialOf(Target(c)).Invites.Remove(GcId(c.User));
				return new JsonObject();
			});
			Route("PUT", "/friends/refuse_relationship", c =>
			{
				Unlink(c.User, Target(c));
				return new JsonObject();
			});
			Route("PUT", "/friends/send_energy", c => SendEnergy(c.User, Target(c)));
			Route("PUT", "/friends/get_energy", c =>
			{
				if (!SocialOf(c.User).EnergyIn.Remove(GcId(Target(c)))) throw new Fail("FRIEND005", "no_energy_to_take");
				return new JsonObject { ["quota_info"] = new JsonArray(TakeEnergy(c.User, 1)) };
			});
			Route("PUT", "/friends/take_receive_at_once", c =>
			{
				TakeEnergy(c.User, SocialOf(c.User).EnergyIn.Count);
				SocialOf(c.User).EnergyIn.Clear();
				foreach (var id in c.User["friends"].AsArray().Select(id => (int)id).Where(id => !SocialOf(c.User).EnergySent.Contains(id)).ToList())
					SendEnergy(c.User, UserByGc(id));
				return new JsonObject();
			});
			Route("GET", "/friends/center_position.json", c =>
			{
				var land = Target(c)["lands"].AsArray().FirstOrDefault() ?? throw new Fail("FRIEND006", "no_lands");
				return new JsonObject { ["center_cell"] = new JsonObject { ["x"] = (int)land[0], ["y"] = (int)land[1] } };
			});
			var personalInformation = HandlerOf("POST", "/users/personal_information.json");
			Route("POST", "/users/personal_information.json", c =>
			{
				var info = personalInformation(c);
				info["gamecharacter"]["invited_status"]["invited"] = SocialOf(c.User).Invites.Contains(c.Int("gc_id"));
				return info;
			});

			// Messages.
			Route("GET", "/api/messages", c => new JsonObject
			{
				["last_check_timestamp"] = "2024-01-01T00:00:00",
				["public_msgs"] = new JsonArray(PublicMessages.Where(m => (int)m["course_id"] == (int)c.User["current_course_id"]).Select(m => m.DeepClone()).ToArray()),
				["private_msgs"] = SocialOf(c.User).Messages.DeepClone(), ["group_msgs"] = new JsonArray(),
			});
			Route("POST", "/api/messages/delete_private_msg/{type}/{id}", c =>
			{
				var message = SocialOf(c.User).Messages.FirstOrDefault(m => (int)m["id"] == c.Int("id")) ?? throw new Fail("MESSAGE001", "Message not found");
				SocialOf(c.User).Messages.Remove(message);
				return new JsonObject();
			});
			Route("POST", "/private_msgs/gamecharacter_message.json", c =>
			{
				var receiver = Target(c, "receiver_id");
				var texts = c["type"] == "friend" ? PresetMessages : PresetMessages.Where(m => m != "thanks");
				return new JsonObject
				{
					["receiver_info"] = new JsonObject
					{
						["id"] = GcId(receiver), ["level"] = receiver["gc"]["level"].DeepClone(), ["nickname"] = (string)receiver["nickname"],
						["profile_pic"] = null, ["remain_msg_count"] = QuotaLeft(c.User, GcId(receiver)),
					},
					["message_list"] = new JsonArray(texts.Select(m => (JsonNode)new JsonObject { ["id"] = Array.IndexOf(PresetMessages, m) + 1, ["content"] = m }).ToArray()),
				};
			});
			Route("POST", "/private_msgs/send_msg_with_receiver_gc_id", c =>
			{
				var receiver = Target(c, "receiver_gc_id");
				var left = QuotaLeft(c.User, GcId(receiver));
				var text = PresetMessages.ElementAtOrDefault(c.Int("msg_id") - 1) ?? throw new Fail("MESSAGE002", "No such message");
				if (left <= 0) return new JsonObject { ["data"] = -1 };
				SocialOf(c.User).Quota[GcId(receiver)] = --left;
				SocialOf(receiver).Messages.Add(PrivateMessage(c.User, receiver, "A message from %{sender_name}", (string)Translations["private_msgs"]["MSGS"][text]));
				return new JsonObject { ["data"] = left };
			});

			// Rankings (the world's; the classes joined are the map area's, none unless it answers them).
			if (!_routes.Any(r => string.Join("/", r.Segments) == "/api/gamecharacters/joined_groups"))
				Route("POST", "/api/gamecharacters/joined_groups", c => new JsonArray());
			Route("GET", "/api/rankings/territory/{n}/{period}", c => Ranking(c, LandCount, InCourse((int)c.User["current_course_id"])));
			Route("GET", "/api/rankings/problem_solving/{n}/{period}", c => Ranking(c, u => (int)u["gc"]["problem_solving"], InCourse((int)c.User["current_course_id"])));
			Route("GET", "/api/rankings/contest/{n}/{period}", c => Ranking(c, LandCount, Contestants));

			// Missions.
			Route("POST", "/mission", c =>
			{
				var list = Missions.DeepClone();
				foreach (var mission in SocialOf(c.User).Missions) Counted(c.User, mission.AsObject());
				list["missions"] = SocialOf(c.User).Missions.DeepClone();
				return list;
			});
			Route("POST", "/api/missions/update_check_time", c => new JsonObject());
			Route("POST", "/api/missions/start_mission/{id}", c =>
			{
				var mission = MissionOf(c, c.Int("id"));
				if (SocialOf(c.User).Missions.Any(m => (string)m["status"] == "start")) throw new Fail("MISSION002", "Another mission is going on");
				mission["status"] = "start";
				return new JsonObject();
			});
			Route("POST", "/api/missions/quit_mission/{id}", c =>
			{
				MissionOf(c, c.Int("id"))["status"] = "suspend";
				return new JsonObject();
			});
			Route("POST", "/mission/finish_mission", c =>
			{
				var mission = Counted(c.User, MissionOf(c, c.Int("mid")));
				if (JsonNumber(mission["progress"]) < 1) throw new Fail("MISSION003", "The mission is not complete");
				SocialOf(c.User).Missions.Remove(mission);
				if (mission["reward_name"] is JsonNode reward) AddToBag(c.User, (int)Monsters.First(m => (string)m["name"] == (string)reward)["id"], 1);
				return new JsonObject();
			});

			// A battle won counts for the missions of battles.
			Wrap("POST", "/api/rooms/submit/{qid}", (c, result) =>
			{
				if ((bool)result["hexagon_owner_changed"]) c.User["battles_won"] = ((int?)c.User["battles_won"] ?? 0) + 1;
			});

			// The contest course: its parameter carries the rules and the time range.
			var parameter = HandlerOf("GET", "/api/v2/parameter");
			Route("GET", "/api/v2/parameter", c =>
			{
				var result = parameter(c);
				if ((int)c.User["current_course_id"] != ContestCourseId) return result;
				result["contest_type"] = "normal";
				result["contest_special_rule"] = new JsonObject { ["enable_timer"] = true, ["instant_rank"] = true, ["gc_score_rank"] = true };
				_contestStart ??= DateTimeOffset.Now + ContestStartsIn;
				result["config"]["available_time_ranges"] = new JsonArray(new JsonArray(_contestStart.Value.ToUnixTimeSeconds(), ContestEnd.ToUnixTimeSeconds()));
				return result;
			});
			Route("POST", "/map/get_contest_info", c =>
			{
				var ranked = Contestants.OrderByDescending(LandCount).ToList();
				return new JsonObject
				{
					["personal_rank_data"] = new JsonObject { ["total"] = ranked.Count, ["rank"] = ranked.IndexOf(c.User) + 1, ["score"] = LandCount(c.User) },
					["top_ten_rank_data"] = new JsonArray(ranked.Take(10).Select(u => (JsonNode)new JsonObject { ["name"] = (string)u["nickname"], ["score"] = LandCount(u) }).ToArray()),
				};
			});
			Route("POST", "/gamecharacters/on_forever_locked", c => new JsonObject
			{
				["contest_result"] = _contestStart == null || DateTimeOffset.Now < ContestEnd ? null : new JsonObject
				{
					["show_panel"] = true, ["rank"] = Contestants.OrderByDescending(LandCount).ToList().IndexOf(c.User) + 1, ["score"] = LandCount(c.User),
					["ref_name"] = (string)c.User["nickname"], ["show_rankings"] = true, ["context"] = "Thank you for playing the Math Cup!",
				},
			});
			Route("GET", "/map/rankings/1", c => new JsonArray(Contestants.OrderByDescending(LandCount)
				.Select(u => (JsonNode)new JsonObject { ["name"] = (string)u["nickname"], ["score"] = LandCount(u) }).ToArray()));
		}

		JsonNode SendEnergy(JsonObject me, JsonObject friend)
		{
			if (!IsFriend(me, GcId(friend))) throw new Fail("FRIEND004", "not_friends");
			if (SocialOf(me).EnergySent.Contains(GcId(friend))) throw new Fail("FRIEND007", "energy_already_sent");
			SocialOf(me).EnergySent.Add(GcId(friend));
			SocialOf(friend).EnergyIn.Add(GcId(me));
			return new JsonObject();
		}

		float TakeEnergy(JsonObject me, int count)
		{
			var gc = me["gc"];
			var quota = Math.Min(JsonNumber(gc["quota"]) + count, JsonNumber(gc["quota_maximum"]));
			gc["quota"] = quota;
			return (float)quota;
		}

		// A mission with its progress: of its total, the lands held, the battles won or (else) the questions answered right.
		static JsonObject Counted(JsonObject user, JsonObject mission)
		{
			var total = (int)mission["total_count"];
			var done = Math.Min(total, (string)mission["type"] switch
			{
				"territory" => LandCount(user),
				"attack" => (int?)user["battles_won"] ?? 0,
				_ => (int)user["gc"]["problem_solving"],
			});
			mission["finish_count"] = done;
			mission["progress"] = done / (double)total;
			return mission;
		}

		JsonObject MissionOf(Call c, int id) =>
			SocialOf(c.User).Missions.FirstOrDefault(m => (int)m["id"] == id)?.AsObject() ?? throw new Fail("MISSION001", "No such mission");
	}
}
