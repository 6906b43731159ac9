// Stand-in for the game's server (see GameServer.cs): battles. Attacking or training a land opens a room with one question,
// of the kind next in QuestionOrder, and costs one energy (quota); the answer submitted is judged against that question: a
// right one lowers the attacked land's HP, winning it at none left (or heals the trained one and adds to its EXP), and pays
// money and experience. Give up, resume (also of an exam mission, StartExam), explanations, error reports and the placement
// quiz of the courses in PreQuizCourses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Stubs.Server
{
	public sealed partial class GameServer
	{
		/// <summary>The kinds of question (Bank "kind") rooms ask, in turn.</summary>
		public List<string> QuestionOrder { get; set; } = new List<string> { "choice", "multiple", "true_false", "fill_in", "essay", "reading", "pdf" };
		/// <summary>The seconds a room gives to answer.</summary>
		public int AnswerSeconds { get; set; } = 120;
		/// <summary>The answers submitted, as sent: a room's "ans", an exam's "questions".</summary>
		public List<string> Answers { get; } = new List<string>();
		/// <summary>The error reports received (qid, content, client_info, error_type_ids).</summary>
		public List<JsonObject> ErrorReports { get; } = new List<JsonObject>();
		/// <summary>The courses whose players take a placement quiz once, on entering the map (none unless set).</summary>
		public List<int> PreQuizCourses { get; } = new List<int>();

		int _asked, _rooms;

		// One question of each kind: ques_type_id, answer type, answer slots, content and answer (a choice's answer is its
		// selections marked is_answer; an essay takes any text). Its q_info id is id + 1000.
		static readonly JsonArray Bank = Json("""
			[{"kind":"choice","id":1001,"type":-10000,"answer_type":"alphabet","slots":1,"content":"<p>3 + 4 = ?</p>","explanation":"3 + 4 = 7.",
			  "selections":[{"position":"A","content":"6","is_answer":false},{"position":"B","content":"7","is_answer":true},{"position":"C","content":"8","is_answer":false},{"position":"D","content":"9","is_answer":false}]},
			 {"kind":"multiple","id":1002,"type":-10000,"answer_type":"alphabet","slots":2,"content":"<p>Which numbers are even?</p>","explanation":"2 and 4 halve evenly.",
			  "selections":[{"position":"A","content":"2","is_answer":true},{"position":"B","content":"3","is_answer":false},{"position":"C","content":"4","is_answer":true},{"position":"D","content":"5","is_answer":false}]},
			 {"kind":"true_false","id":1003,"type":-10003,"answer_type":"trueFalse","slots":1,"content":"<p>A square has four sides.</p>","answer":["O"],"explanation":"Count them."},
			 {"kind":"fill_in","id":1004,"type":-10005,"answer_type":"fill","slots":2,"content":"<p>10 + 5 = (1), 10 - 5 = (2)</p>","answer":["15","5"],"explanation":"Add, then take away."},
			 {"kind":"essay","id":1005,"type":-10010,"answer_type":"fill","slots":1,"content":"<p>Why do leaves fall in autumn?</p>","explanation":"Trees keep their water for winter."},
			 {"kind":"reading","id":1006,"type":-10007,"answer_type":"none","slots":1,"name":"The fox","content":"<p>A red fox lives in the wood. It sleeps by day.</p>","explanation":"",
			  "sub_questions":[{"id":2061,"ques_type":"choice","content":"<p>What colour is the fox?</p>",
			    "selections":[{"position":"A","content":"Red","is_answer":true},{"position":"B","content":"Blue","is_answer":false}]},
			   {"id":2062,"ques_type":"essay","content":"<p>When does the fox sleep?</p>"}]},
			 {"kind":"pdf","id":1007,"type":1,"answer_type":"alphabet","slots":1,"content":"","file_url":"/files/fractions.pdf","answer":["C"],"explanation":""}]
			""").AsArray();

		static readonly int[] ExamQuestions = { 1001, 1003 };

		static JsonNode Question(int id) => Bank.FirstOrDefault(q => (int)q["id"] == id) ?? throw new Fail("QUESTION001", "No such question");

		static int InfoId(JsonNode q) => (int)q["id"] + 1000;

		static string[] Answer(JsonNode q) => q["selections"] is JsonArray s
			? s.Where(x => (bool)x["is_answer"]).Select(x => (string)x["position"]).ToArray()
			: q["answer"]?.AsArray().Select(a => (string)a).ToArray();

		static bool Answered(string[] given) => given.Length > 0 && !given.Any(a => string.IsNullOrWhiteSpace(a) || a == "NO_ANSWERS" || a == "TIMEOUT");

		static bool IsRight(JsonNode q, string[] given)
		{
			if (!Answered(given)) return false;
			var right = Answer(q);
			if (right == null) return true;
			return q["selections"] != null
				? given.OrderBy(a => a).SequenceEqual(right.OrderBy(a => a))
				: given.Select(a => a.Trim()).SequenceEqual(right, StringComparer.OrdinalIgnoreCase);
		}

		// The question's content as the client stores it (q_info): a choice's selections are sent as JSON text.
		static JsonObject Info(JsonNode q, int id) => new JsonObject
		{
			["id"] = id, ["content"] = q["content"].DeepClone(), ["is_dynamic"] = false, ["selections"] = q["selections"]?.ToJsonString(),
		};

		JsonArray Infos(JsonNode q)
		{
			if ((int)q["type"] > 0) return new JsonArray(new JsonObject { ["id"] = q["id"].DeepClone(), ["file_url"] = Url + q["file_url"] });
			if ((int)q["type"] != -10007) return new JsonArray(Info(q, InfoId(q)));
			var subs = q["sub_questions"].AsArray().Select(s =>
			{
				var info = Info(s, (int)s["id"]);
				info["ques_type"] = s["ques_type"].DeepClone();
				return (JsonNode)info;
			});
			var material = new JsonObject
			{
				["id"] = InfoId(q), ["question_id"] = q["id"].DeepClone(), ["content"] = q["content"].DeepClone(), ["media_explanation"] = null, ["question_sequential_id"] = InfoId(q),
			};
			return new JsonArray(new JsonObject
			{
				["id"] = InfoId(q), ["name"] = q["name"].DeepClone(),
				["material_info"] = new JsonArray(new JsonObject { ["material"] = material, ["questions"] = new JsonObject { ["sub_questions"] = new JsonArray(subs.ToArray()) } }),
			});
		}

		// A room's question as the attack, train and resume answers carry it.
		JsonObject RoomView(JsonObject room)
		{
			var view = new JsonObject
			{
				["remain_seconds"] = AnswerSeconds, ["is_attack_monster"] = false, ["type"] = room["type"].DeepClone(), ["sponsor_image_urls"] = new JsonArray(),
				["is_show_sponsor_title"] = false, ["is_no_quota"] = false, ["has_enough_question"] = true,
			};
			if ((string)room["type"] == "exam_mission")
			{
				view["attack_questions"] = new JsonArray(ExamQuestions.Select(id => (JsonNode)id).ToArray());
				view["mission_mode"] = 0;
				return view;
			}
			var q = Question((int)room["qid"]);
			view["attack_questions"] = new JsonArray(new JsonObject
			{
				["id"] = q["id"].DeepClone(), ["status"] = "published", ["course_id"] = 1, ["difficulty_id"] = 1, ["level"] = 1, ["maker_gc_id"] = 0, ["media_type"] = 0,
				["publisher_id"] = 1, ["book_volume_id"] = 1, ["section_id"] = 11, ["serial_number"] = "Q" + q["id"], ["q_info_table_name"] = null,
				["q_info_id"] = InfoId(q), ["ques_topic_id"] = 1, ["ques_type_id"] = q["type"].DeepClone(), ["total_count"] = 0, ["ans_slot_count"] = q["slots"].DeepClone(),
				["average_square_time"] = 0, ["average_time"] = 0, ["title"] = q["kind"].DeepClone(), ["description"] = "", ["answer_type"] = q["answer_type"].DeepClone(),
			});
			view["q_infos"] = new JsonObject { [q["type"].ToString()] = Infos(q) };
			return view;
		}

		JsonObject EnterRoom(Call c, string type, int x, int y)
		{
			if (c.User["room"] != null) throw new Fail("ROOM001", "You are already in a fight");
			var owner = LandOwnerOf(x, y);
			if ((owner == c.User) != (type == "train")) throw new Fail("GENERAL005", type == "train" ? "You can only train your own land" : "You cannot attack your own land");
			if ((int)c.Gc["quota"] <= 0) return new JsonObject { ["is_no_quota"] = true, ["is_attack_monster"] = false, ["has_enough_question"] = true };
			var kind = QuestionOrder[_asked++ % QuestionOrder.Count];
			var room = new JsonObject { ["type"] = type, ["qid"] = Bank.First(q => (string)q["kind"] == kind)["id"].DeepClone(), ["x"] = x, ["y"] = y };
			c.Gc["quota"] = (int)c.Gc["quota"] - 1;
			return Open(c.User, room, owner == null ? 0 : (int)owner["gc"]["id"]);
		}

		JsonObject Open(JsonObject user, JsonObject room, int ownerGcId = 0)
		{
			user["room"] = room;
			user["gc"]["room_id"] = ++_rooms;
			var view = RoomView(room);
			view["org_owner_gc_id"] = ownerGcId;
			return view;
		}

		/// <summary>Puts the user in an exam mission room (its questions: a choice and a true-or-false); the game resumes it.</summary>
		public JsonObject StartExam(JsonObject user) => Open(user, new JsonObject { ["type"] = "exam_mission" });

		// Ends the caller's fight in the room that fits.
		static JsonObject Leave(Call c, Func<JsonObject, bool> fits)
		{
			if (!(c.User["room"] is JsonObject room) || !fits(room)) throw new Fail("ROOM002", "You are not in this fight");
			c.User["room"] = null;
			c.Gc["room_id"] = null;
			return room;
		}

		static JsonObject Pay(Call c, bool right, int money, int exp)
		{
			var gc = c.Gc;
			gc["money"] = (int)gc["money"] + (right ? money : 0);
			gc["exp"] = (int)gc["exp"] + (right ? exp : 0);
			gc["problem_solving"] = (int)gc["problem_solving"] + (right ? 1 : 0);
			return new JsonObject
			{
				["correct"] = right ? 1 : 0, ["money"] = right ? money : 0, ["exp"] = right ? exp : 0, ["total_damage"] = 0, ["hexagon_owner_changed"] = false,
				["need_update_quota"] = true, ["level_up_data"] = null,
			};
		}

		JsonObject Submit(Call c)
		{
			var room = Leave(c, r => (int?)r["qid"] == c.Int("qid"));
			var q = Question(c.Int("qid"));
			Answers.Add(c["ans"]);
			var given = JsonNode.Parse(c["ans"] == "" ? "[]" : c["ans"]).AsArray();
			JsonArray subResults = null;
			bool right;
			if ((int)q["type"] == -10007)
			{
				// A reading answer: the log of its sub-questions; those left unanswered are not judged.
				var log = given.FirstOrDefault()?["submitAnswerLog"]?.AsArray() ?? new JsonArray();
				subResults = new JsonArray(log.Select(entry => (Sub: q["sub_questions"].AsArray().First(s => (int)s["id"] == int.Parse((string)entry["qID"])),
						Given: entry["answer"].AsArray().Select(a => (string)a).ToArray()))
					.Where(e => Answered(e.Given))
					.Select(e => (JsonNode)new JsonObject { ["q_info_id"] = e.Sub["id"].DeepClone(), ["ques_type"] = e.Sub["ques_type"].DeepClone(), ["correct"] = IsRight(e.Sub, e.Given) })
					.ToArray());
				right = subResults.Count == q["sub_questions"].AsArray().Count && subResults.All(r => (bool)r["correct"]);
			}
			else right = IsRight(q, given.Select(a => (string)a).ToArray());

			int x = (int)room["x"], y = (int)room["y"];
			var train = (string)room["type"] == "train";
			var result = Pay(c, right, train ? 20 : 50, train ? 5 : 10);
			if (subResults != null) result["answer_result"] = new JsonObject { ["sub_questions"] = subResults };
			if (!right) return result;
			var owner = LandOwnerOf(x, y);
			var land = owner?["lands"].AsArray().First(l => (int)l[0] == x && (int)l[1] == y);
			var terrain = TerrainOf(land);
			var (level, hp, exp) = LandState(x, y, terrain);
			if (train)
			{
				// Training heals and adds EXP; at the max EXP the land levels up.
				hp = Math.Min(hp + 20, (int)terrain["max_hp"]);
				exp += 20;
				_landStates[(x, y)] = exp >= LandMaxExp ? (level + 1, hp, exp - LandMaxExp) : (level, hp, exp);
				result["heal_hexagon_data"] = new JsonArray(x, y, (int)land[2], hp, 20);
				return result;
			}
			// An attack lowers the land's HP; at none left the attacker takes the land, fresh.
			result["total_damage"] = 100;
			if (hp > 100)
			{
				_landStates[(x, y)] = (level, hp - 100, exp);
				return result;
			}
			owner?["lands"].AsArray().Remove(land);
			c.User["lands"].AsArray().Add(new JsonArray(x, y, land == null ? 1 : (int)land[2]));
			_landStates.Remove((x, y));
			result["hexagon_owner_changed"] = true;
			return result;
		}

		JsonObject Explanation(JsonNode q)
		{
			var info = Info(q, InfoId(q));
			info["explanation"] = q["explanation"].DeepClone();
			info["media_explanation"] = null;
			var answers = new JsonArray((Answer(q) ?? Array.Empty<string>()).Select(a => (JsonNode)a).ToArray());
			var local = new JsonObject();
			switch ((int)q["type"])
			{
				case -10000:
					info["answers"] = answers.ToJsonString();
					local["choice_q"] = info;
					return new JsonObject { ["partial_name"] = "choice_question", ["local"] = local };
				case -10003:
					local["tf_ques"] = info;
					local["answers"] = answers.ToJsonString();
					return new JsonObject { ["partial_name"] = "true_or_false", ["local"] = local };
				case -10005:
					local["fill_in_q"] = info;
					local["answers"] = new JsonArray(answers.Select(a => (JsonNode)new JsonArray(a.DeepClone())).ToArray()).ToJsonString();
					return new JsonObject { ["partial_name"] = "fill_in_question", ["local"] = local };
				case -10010:
					local["essay_q"] = info;
					return new JsonObject { ["partial_name"] = "essay", ["local"] = local };
				case -10007:
					local["reading_q"] = new JsonObject { ["id"] = InfoId(q), ["name"] = q["name"].DeepClone() };
					return new JsonObject { ["partial_name"] = "reading_question", ["local"] = local };
				default:
					local["file_url"] = Url + q["file_url"];
					return new JsonObject { ["partial_name"] = "pdf_question", ["local"] = local };
			}
		}

		bool HasPreQuiz(JsonObject user) => PreQuizCourses.Contains((int)user["current_course_id"])
			&& !(user["pre_quiz_done"]?.AsArray().Any(id => (int)id == (int)user["current_course_id"]) ?? false);

		partial void BattleRoutes()
		{
			Route("POST", "/api/rooms/attack/{save}/{x}/{y}", c => EnterRoom(c, "attack", c.Int("x"), c.Int("y")));
			Route("POST", "/api/rooms/attack/{save}/{x}/{y}/{monster}", c => EnterRoom(c, "attack", c.Int("x"), c.Int("y")));
			Route("POST", "/api/rooms/train", c => EnterRoom(c, "train", c.Int("x"), c.Int("y")));
			Route("POST", "/api/rooms/submit/{qid}", Submit);
			Route("POST", "/api/rooms/give_up", c =>
			{
				if (c.User["room"] != null) Leave(c, r => true);
				return new JsonObject();
			});
			Route("POST", "/api/rooms/resume_fight", c => c.User["room"] is JsonObject room ? RoomView(room) : throw new Fail("ROOM002", "You are not in a fight"));
			Route("POST", "/api/questions/explanation/{qid}", c => Explanation(Question(c.Int("qid"))));
			Route("PUT", "/api/error_reports", c =>
			{
				if (c["content"].Trim() == "" || c["qid"] == "") throw new Fail("ERROR_REPORT001", "Tell us which question and what is wrong");
				ErrorReports.Add(c.Params.DeepClone().AsObject());
				return new JsonObject();
			});

			// Exam missions: each question is fetched by itself; all answers are submitted at once.
			Route("GET", "/questions/{file}", c =>
			{
				var q = Question(int.Parse(c["file"].Replace(".json", "")));
				var info = Info(q, InfoId(q));
				info["q_info_id"] = InfoId(q);
				info["selections"] = q["selections"]?.DeepClone();
				info["explanation"] = q["explanation"].DeepClone();
				info["media_explanation"] = null;
				return new JsonObject
				{
					["question"] = new JsonObject
					{
						["id"] = q["id"].DeepClone(), ["answer_type"] = q["answer_type"].DeepClone(), ["ans_slot_count"] = q["slots"].DeepClone(),
						["type"] = (int)q["type"] == -10003 ? "true_or_false" : "choice", ["render_info"] = info, ["answer"] = string.Join(",", Answer(q)),
					},
				};
			});
			Route("POST", "/api/rooms/exam_mission_submit", c =>
			{
				Leave(c, r => (string)r["type"] == "exam_mission");
				Answers.Add(c["questions"]);
				var answers = JsonNode.Parse(c["questions"]).AsObject();
				var results = ExamQuestions.ToDictionary(id => id,
					id => answers[id.ToString()]?["answer"] is JsonArray a && IsRight(Question(id), a.Select(x => (string)x).ToArray()));
				var right = results.Count(r => r.Value);
				var paid = Pay(c, right > 0, 30 * right, 5 * right);
				return new JsonObject
				{
					["money"] = paid["money"].DeepClone(), ["correct_count"] = right, ["question_count"] = results.Count, ["show_detail"] = true,
					["correct_rate"] = (double)right / results.Count,
					["questions"] = new JsonObject(results.Select(r => KeyValuePair.Create(r.Key.ToString(), (JsonNode)new JsonObject { ["correct"] = r.Value ? 1 : 0 }))),
				};
			});

			// The placement quiz: two choice questions, judged by the game; the server keeps the results.
			Route("POST", "/api/map/pre_quiz", c => HasPreQuiz(c.User)
				? new JsonObject
				{
					["description"] = "<p>Welcome! Answer two questions so that we know where to start.</p>",
					["questions"] = new JsonObject { ["-10000"] = new JsonArray(Bank.Take(2).Select(q => (JsonNode)Info(q, InfoId(q))).ToArray()) },
				}
				: throw new Fail("PRE_QUIZ003", "No pre-quiz"));
			Route("POST", "/api/rooms/pre_quiz_submit", c =>
			{
				if (!HasPreQuiz(c.User)) throw new Fail("PRE_QUIZ003", "No pre-quiz");
				var results = c.Params["answer_results"]?.AsArray().Select(r => (string)r).ToList() ?? new List<string>();
				if (c.User["pre_quiz_done"] == null) c.User["pre_quiz_done"] = new JsonArray();
				c.User["pre_quiz_done"].AsArray().Add((int)c.User["current_course_id"]);
				return new JsonObject
				{
					["type"] = "Finish", ["text"] = $"You got {results.Count(r => r == "true")} of {results.Count} right. Your lands are ready!", ["button_text"] = "Go",
				};
			});
		}
	}
}
