// Stand-in for the game's server (see GameServer.cs): the study content tree (publisher > subject > book volumes of a year >
// chapter groups > chapters) and the player's doing chapters ("doing_sections", [11] until saved). The two volumes are of
// grades 4 and 5, and the courses restrict content to the player's grade (grade_question_restricted), so for a grade-5
// player the first volume is of an improper grade.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Stubs.Server
{
	public sealed partial class GameServer
	{
		static readonly JsonNode ContentPublishers = Json("""[{"id":1,"name":"Example Press","obfuscated_id":"pub1"}]""");
		static readonly JsonNode ContentSubjects = Json("""[{"id":1,"name":"Mathematics","obfuscated_id":"sub1","publisher_id":1}]""");
		static readonly JsonNode ContentVolumes = Json("""
			[{"id":1,"name":"Grade 4 Volume 1","year":2024,"grade":4,"number":1,"obfuscated_id":"bv1","subject_id":1},
			 {"id":2,"name":"Grade 5 Volume 2","year":2024,"grade":5,"number":2,"obfuscated_id":"bv2","subject_id":1}]
			""");
		static readonly Dictionary<string, JsonNode> ContentSections = new Dictionary<string, JsonNode>
		{
			["bv1"] = Json("""
				[{"id":20,"name":"Multiplication","number":1,"book_volume_id":1,"finish_ratio":0.0,"sections":[
				  {"id":21,"name":"Times tables","number":1,"book_volume_id":1,"finish_ratio":0.0},
				  {"id":22,"name":"Long multiplication","number":2,"book_volume_id":1,"finish_ratio":0.0}]}]
				"""),
			["bv2"] = Json("""
				[{"id":10,"name":"Fractions","number":1,"book_volume_id":2,"finish_ratio":0.5,"sections":[
				  {"id":11,"name":"Adding fractions","number":1,"book_volume_id":2,"finish_ratio":0.5},
				  {"id":12,"name":"Comparing fractions","number":2,"book_volume_id":2,"finish_ratio":0.0}]},
				 {"id":13,"name":"Decimals","number":2,"book_volume_id":2,"finish_ratio":1.0,"sections":[]}]
				"""),
		};

		/// <summary>Every chapter a player can choose, with the grade of its volume.</summary>
		static IEnumerable<(JsonNode Chapter, int Grade)> ContentChapters =>
			ContentSections.SelectMany(volume => volume.Value.AsArray().SelectMany(group =>
				(group["sections"].AsArray().Count > 0 ? group["sections"].AsArray().ToArray() : new[] { group })
					.Select(chapter => (chapter, (int)ContentVolumes.AsArray().First(v => (string)v["obfuscated_id"] == volume.Key)["grade"]))));

		partial void ContentRoutes()
		{
			Route("POST", "/api/contents/own_book_contents", c => Json("""["Publisher_1","Subject_1","BookVolume_1","BookVolume_2"]"""));
			Route("GET", "/api/contents/publishers", c => ContentPublishers.DeepClone());
			Route("GET", "/api/contents/publishers/{id}/subjects", c => c["id"] == "pub1" ? ContentSubjects.DeepClone() : new JsonArray());
			Route("GET", "/api/contents/subjects/{id}/book_volumes", c => c["id"] == "sub1" ? ContentVolumes.DeepClone() : new JsonArray());
			Route("GET", "/api/contents/book_volumes/{id}/sections", c => ContentSections.TryGetValue(c["id"], out var sections) ? sections.DeepClone() : new JsonArray());
			Route("POST", "/api/contents/doing_sections", c =>
			{
				var ids = (c.User["doing_sections"] ?? Json("[11]")).AsArray().Select(id => (int)id).ToList();
				return new JsonArray(ContentChapters.Where(x => ids.Contains((int)x.Chapter["id"])).Select(x => (JsonNode)new JsonObject
				{
					["id"] = x.Chapter["id"].DeepClone(), ["name"] = x.Chapter["name"].DeepClone(), ["number"] = x.Chapter["number"].DeepClone(),
					["source"] = "book", ["grade"] = x.Grade,
				}).ToArray());
			});
			Route("POST", "/api/contents/update_doing_sections", c =>
			{
				c.User["doing_sections"] = c["section_ids"] == "" ? new JsonArray() : Json(c["section_ids"]);
				return new JsonObject();
			});
			var parameter = _routes.First(r => r.Verb == "GET" && string.Join("/", r.Segments) == "/api/v2/parameter").Handler;
			Route("GET", "/api/v2/parameter", c =>
			{
				var data = parameter(c);
				data["config"]["grade_question_restricted"] = true;
				return data;
			});
		}
	}
}
