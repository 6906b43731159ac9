// Stand-in for the game's server (the real one is not part of the project): a plain in-process HTTP server on 127.0.0.1
// at a free port. It answers the paths the game's API classes build with the envelope the client reads
// ({"status":"ok","data":...} / {"status":"error","data":{"code":...,"message":...}}) from a route table of lambdas, and
// keeps the little state a job needs (users with passwords and sessions, their game character, lands, bag...).
// The caller is known by the "Authorization: Bearer <token>" header or the "session" cookie set at sign-in.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;

namespace Stubs.Server
{
	public sealed partial class GameServer : IDisposable
	{
		readonly HttpListener _listener = new HttpListener();
		readonly List<(string Verb, string[] Segments, bool Auth, Func<Call, JsonNode> Handler)> _routes = new();
		readonly object _lock = new object();

		/// <summary>The base URL to give to ServerDef.Host, e.g. http://127.0.0.1:5123 (no trailing slash).</summary>
		public string Url { get; }
		/// <summary>Accounts: the user's fields plus "password", "token", "gc" (game character), "lands", "bag"...</summary>
		public List<JsonObject> Users { get; } = new List<JsonObject>();
		/// <summary>"VERB /path" of every request answered, oldest first.</summary>
		public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

		public static GameServer Start()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return new GameServer(port);
		}

		GameServer(int port)
		{
			Url = $"http://127.0.0.1:{port}";
			_listener.Prefixes.Add(Url + "/");
			AccountRoutes();
			WorldRoutes();
			BattleRoutes();
			ItemRoutes();
			SocialRoutes();
			ContentRoutes();
			PetRoutes();
			CourseRoutes();
			Seed();
			_listener.Start();
			Task.Run(Listen);
		}

		// Each area's paths, in GameServer.<Area>.cs.
		partial void BattleRoutes();
		partial void ItemRoutes();
		partial void SocialRoutes();
		partial void ContentRoutes();
		partial void PetRoutes();
		partial void CourseRoutes();

		/// <summary>Adds (or replaces) the answer to VERB pattern; "{name}" matches one path segment. auth: only for a signed-in user.</summary>
		public void Route(string verb, string pattern, Func<Call, JsonNode> handler, bool auth = true)
		{
			var segments = pattern.Split('/');
			lock (_lock)
			{
				_routes.RemoveAll(r => r.Verb == verb && r.Segments.SequenceEqual(segments));
				_routes.Add((verb, segments, auth, handler));
			}
		}

		public JsonObject FindUser(string account) => Users.FirstOrDefault(u => (string)u["account"] == account);

		public void Dispose()
		{
			try { _listener.Stop(); _listener.Close(); } catch (ObjectDisposedException) { }
		}

		async Task Listen()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await _listener.GetContextAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Answer(context));
			}
		}

		void Answer(HttpListenerContext context)
		{
			var request = context.Request;
			var path = request.Url.AbsolutePath;
			int status;
			JsonNode body;
			var call = new Call { Server = this, Verb = request.HttpMethod, Path = path };
			lock (_lock)
			{
				Requests.Enqueue(call.Verb + " " + path);
				try
				{
					call.Params = ReadParams(request);
					call.User = FindByToken(request.Headers["Authorization"]?.Replace("Bearer ", "") ?? request.Cookies["session"]?.Value);
					var segments = path.Split('/');
					var route = _routes.FirstOrDefault(r => r.Verb == call.Verb && Match(r.Segments, segments, call.Args));
					if (route.Handler == null) throw new Fail("NOT_FOUND", $"No route for {call.Verb} {path}", 404);
					if (route.Auth && call.User == null) throw new Fail("USER_AUTH_FAILED", "Please sign in again", 401);
					(status, body) = (200, new JsonObject { ["status"] = "ok", ["data"] = route.Handler(call) });
				}
				catch (Fail fail)
				{
					(status, body) = (fail.Status, Envelope(fail));
				}
				catch (Exception e)
				{
					(status, body) = (500, Envelope(new Fail("SERVER_ERROR", e.GetType().Name + ": " + e.Message)));
				}
			}
			var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
			var response = context.Response;
			response.StatusCode = status;
			response.ContentType = "application/json; charset=utf-8";
			if (call.NewSession != null) response.AppendHeader("Set-Cookie", $"session={call.NewSession}; Path=/");
			response.ContentLength64 = bytes.Length;
			try { response.OutputStream.Write(bytes, 0, bytes.Length); response.Close(); } catch (Exception) { }
		}

		static JsonObject Envelope(Fail fail)
		{
			var data = new JsonObject { ["code"] = fail.Code, ["message"] = fail.Message };
			if (fail.Params != null) data["msg"] = new JsonArray(fail.Message, fail.Params);
			return new JsonObject { ["status"] = "error", ["data"] = data };
		}

		JsonObject FindByToken(string token) =>
			string.IsNullOrEmpty(token) ? null : Users.FirstOrDefault(u => (string)u["token"] == token);

		static bool Match(string[] pattern, string[] path, Dictionary<string, string> args)
		{
			if (pattern.Length != path.Length) return false;
			args.Clear();
			for (var i = 0; i < pattern.Length; i++)
			{
				if (pattern[i].StartsWith("{")) args[pattern[i].Trim('{', '}')] = Uri.UnescapeDataString(path[i]);
				else if (pattern[i] != path[i]) return false;
			}
			return true;
		}

		// The query string, then the body: JSON (an object's members) or a url-encoded form.
		static JsonObject ReadParams(HttpListenerRequest request)
		{
			var result = new JsonObject();
			var query = HttpUtility.ParseQueryString(request.Url.Query);
			foreach (var key in query.AllKeys.Where(k => k != null)) result[key] = query[key];
			if (!request.HasEntityBody) return result;
			var text = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
			if (text.TrimStart().StartsWith("{"))
			{
				foreach (var pair in JsonNode.Parse(text).AsObject().ToList())
					result[pair.Key] = pair.Value?.DeepClone();
			}
			else
			{
				var form = HttpUtility.ParseQueryString(text);
				foreach (var key in form.AllKeys.Where(k => k != null)) result[key] = form[key];
			}
			return result;
		}

		static JsonNode Json(string text) => JsonNode.Parse(text);

		/// <summary>One request as a handler sees it.</summary>
		public sealed class Call
		{
			public GameServer Server;
			public string Verb, Path;
			public JsonObject Params = new JsonObject();
			public Dictionary<string, string> Args = new Dictionary<string, string>();
			/// <summary>The signed-in caller, or null.</summary>
			public JsonObject User;
			internal string NewSession;

			public JsonObject Gc => User?["gc"] as JsonObject;
			/// <summary>A path argument or a parameter as text ("" when absent).</summary>
			public string this[string key] => Args.TryGetValue(key, out var v) ? v : Params[key]?.ToString() ?? "";
			public int Int(string key) => int.TryParse(this[key], out var v) ? v : 0;

			/// <summary>Signs the user in: a new token, sent back as the session cookie too.</summary>
			public string StartSession(JsonObject user)
			{
				NewSession = Guid.NewGuid().ToString("N");
				user["token"] = NewSession;
				User = user;
				return NewSession;
			}
		}

		/// <summary>Thrown by a handler to answer with an error envelope.</summary>
		public sealed class Fail : Exception
		{
			public Fail(string code, string message, int status = 200, JsonObject parameters = null) : base(message)
			{
				Code = code;
				Status = status;
				Params = parameters;
			}

			public string Code { get; }
			public int Status { get; }
			public JsonObject Params { get; }
		}
	}
}
