// Stand-in for the game's server (see GameServer.cs): the courses beside the first four. "History Trail" (course 5, code
// 8U63JLUD) gives its players the placement quiz on first entering it; "Art Studio" (course 6, code V4JG2ITW) has the new
// character select, with characters of its own (a player has none there until one is chosen), and save-energy mode.
using System.Linq;
using System.Text.Json.Nodes;

namespace Stubs.Server
{
	public sealed partial class GameServer
	{
		public const int PreQuizCourseId = 5, NewCharacterCourseId = 6;

		partial void CourseRoutes()
		{
			if (Courses.All(x => (int)x["id"] != PreQuizCourseId))
			{
				Courses.Add(Json("""{"id":5,"is_public":true,"language":"en","school_id":null,"course_code":"8U63JLUD","course_name":"History Trail","description":"Starts with a placement quiz","position":5,"icon_url":{"url":null},"intro_video_url":{"url":null},"category":0}"""));
				Courses.Add(Json("""{"id":6,"is_public":true,"language":"en","school_id":null,"course_code":"V4JG2ITW","course_name":"Art Studio","description":"New characters and a save-energy mode","position":6,"icon_url":{"url":null},"intro_video_url":{"url":null},"category":0}"""));
			}
			PreQuizCourses.Add(PreQuizCourseId);
			Wrap("GET", "/api/v2/parameter", (c, data) =>
			{
				if ((int)c.User["current_course_id"] != NewCharacterCourseId) return;
				data["config"]["new_character_select"] = true;
				data["config"]["enable_save_energy_mode"] = true;
			});
			CharacterPerCourse("/api/courses_lobby/enroll_course");
			CharacterPerCourse("/api/courses/switch_course/{id}");
		}

		// Keeps the character of the course left and brings back the one of the course entered (none yet in Art Studio).
		void CharacterPerCourse(string path)
		{
			var enter = HandlerOf("POST", path);
			Route("POST", path, c =>
			{
				var characters = (c.User["characters"] ??= new JsonObject()).AsObject();
				characters[c.User["current_course_id"].ToString()] = c.Gc["character_id"]?.DeepClone();
				var data = enter(c);
				var course = c.User["current_course_id"].ToString();
				if (characters.ContainsKey(course)) c.Gc["character_id"] = characters[course]?.DeepClone();
				else if (course == NewCharacterCourseId.ToString()) c.Gc["character_id"] = null;
				return data;
			});
		}
	}
}
