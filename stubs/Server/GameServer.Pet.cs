// Stand-in for the game's server (see GameServer.cs): the partner pet (dialogues, cancelling a toy play, the pet's action in
// the map refresh) and course media. Course 3 ("English Island") is the course with the tutorial, so a player there without a
// pet chooses one on entering the map; it also has course music and an intro video, served from /media/.
// A pet plays with a toy while its gc holds "pet_action" ({"action":"playing_toy","ended_at":...,"data":{"x":..,"y":..}}).
using System.Linq;
using System.Text.Json.Nodes;

namespace Stubs.Server
{
	public sealed partial class GameServer
	{
		/// <summary>The course whose parameters switch on the tutorial (and so the pet choice), course music and the intro video.</summary>
		public const int PetCourseId = 3;

		// Lines with the client's markup: \L[name] / \R[name] speaker on the left / right, \N[..] the player's nickname, \cN colour.
		static readonly JsonNode Dialogues = Json("""
			{"npc/101":["\\L[captain_normal]Welcome to the island,\\N[you]! I am the captain.","\\L[captain_normal]Every explorer needs a partner: a \\c1dog\\c0 or a \\c2cat\\c0. Choose yours!"],
			 "npc/102":["\\L[captain_normal]A fine choice! Look after each other."],
			 "dog/103":["\\R[dog_normal]Woof! I am your dog. Tap me any time to talk."],
			 "cat/103":["\\R[cat_normal]Meow! I am your cat. Tap me any time to talk."],
			 "dog":["\\R[dog_normal]Woof! Let us win more land today!","\\R[dog_normal]Answer well and I will guard your land."],
			 "cat":["\\R[cat_normal]Meow! I like the sunny hexagons.","\\R[cat_normal]Keep answering, I am watching your land."]}
			""");

		static readonly JsonNode DialogueNames = Json("""{"captain":"Captain Leo","dog":"pets.names.dog","cat":"pets.names.cat"}""");

		partial void PetRoutes()
		{
			JsonNode Lines(string key) => new JsonObject
			{
				["names"] = DialogueNames.DeepClone(),
				["dialogues"] = Dialogues[key]?.DeepClone() ?? throw new Fail("DIALOGUE001", "No such dialogue"),
			};
			Route("GET", "/api/v1/dialogues/{type}", c => Lines(c["type"]));
			Route("GET", "/api/v1/dialogues/{type}/{number}", c => Lines(c["type"] + "/" + c["number"]));
			Route("POST", "/gc/current_pet/cancel_action", c =>
			{
				if (c.Gc["pet_action"] == null) throw new Fail("PET002", "The pet is not playing");
				c.Gc.Remove("pet_action");
				return new JsonObject();
			});
			Route("GET", "/media/{file}", c => new JsonObject { ["file"] = c["file"] }, auth: false);

			Wrap("GET", "/api/v2/parameter", (c, data) =>
			{
				if ((int)c.User["current_course_id"] != PetCourseId) return;
				data["config"]["enable_tutorial"] = true;
				data["config"]["show_intro_video"] = true;
				data["audios"] = new JsonObject { ["map_bgm"] = Url + "/media/island_map_bgm.ogg" };
				data["videos"] = new JsonObject { ["intro_story"] = Url + "/media/island_intro_story.mp4" };
			});
			Wrap("POST", "/api/map/refresh", (c, data) =>
			{
				if (c.Gc["pet_action"] is JsonNode action) data["pet_action"] = action.DeepClone();
			});
		}

		// Adds to the answer of another area's route (defined before this one).
		void Wrap(string verb, string pattern, System.Action<Call, JsonNode> more)
		{
			var segments = pattern.Split('/');
			var inner = _routes.FirstOrDefault(r => r.Verb == verb && r.Segments.SequenceEqual(segments)).Handler;
			if (inner == null) return;
			Route(verb, pattern, c =>
			{
				var data = inner(c);
				more(c, data);
				return data;
			});
		}
	}
}
