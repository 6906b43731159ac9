/*
 * Checks the arena, contest and chat features from end to end against a separately started
 * socket.io server, with a second player played by a plain socket.io client. Each test builds a
 * Session, which starts the server, points both realtime hosts at it and signs in. Disposing it
 * disconnects, runs frames so that the disconnect events are handled, and then disposes the game
 * and the server in that order. The Rival answers on its own: it keeps the data of the latest
 * event of each name, gets ready on allMemberJoined and submits a wrong answer on each
 * nextQuestion. The local player answers correctly through listeners, so it should win.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DaltetoRealtime;
using PaGamO.Player;
using SimpleJSON;
using SocketIOClient;
using Stubs.Server;
using Xunit;

namespace PaGamO.Tests
{
	public class RealtimeTests
	{
		/// <summary>
		/// The arena identifies the rival by gc id, while the contest and the chat use its user id.
		/// </summary>
		const int RivalUserId = 2, RivalGcId = 102; // student02

		/// The realtime stand-in (node), the game pointed at it and signed in as student01.
		sealed class Session : IDisposable
		{
			/// <summary>
			/// Field initialisers run before the constructor body, so the server is started and the
			/// game created before the hosts are assigned.
			/// </summary>
			public readonly RealtimeServer Realtime = RealtimeServer.Start();
			public readonly Game Game = new Game();

			public Session()
			{
				// Set before choosing the region and signing in, so later realtime connections use
				// this server's URL.
				ServerDef.RealtimeHost = Realtime.Url;
				ServerDef.RealtimeApiHost = Realtime.Url;
				Game.ChooseRegion();
				Game.RunUntil(() => Game.Find("SignInPanel/generalPanel/inputAccount") != null);
				Game.SignIn();
				// Sign-in counts as done once CurrentGc() returns a value.
				Assert.True(Game.RunUntil(() => UserManager.Instance.CurrentGc() != null), Game.Screen);
			}

			/// <summary>
			/// Each rival opens its own socket to the given namespace on this server.
			/// </summary>
			public Rival Rival(string nsp, int id) => new Rival(Realtime.Url, nsp, id);

			public void Dispose()
			{
				// The RunUntil condition never holds, so its frames run out in full before the
				// game and the server are disposed.
				RealtimeCenter.Instance.Disconnect();
				Game.RunUntil(() => false, 60); // its disconnect events land here, not in the next test
				Game.Dispose();
				Realtime.Dispose();
			}
		}

		/// The other player: a plain socket.io client (RealtimeCenter is one per process). In a room it gets ready when all
		/// have joined and answers every question wrong.
		sealed class Rival : IDisposable
		{
			readonly SocketIO _socket;
			readonly ConcurrentDictionary<string, JSONNode> _last = new ConcurrentDictionary<string, JSONNode>();

			public Rival(string url, string nsp, int id)
			{
				// new Uri(base, nsp) resolves the namespace against the server URL, and the
				// standard socket.io path is kept.
				_socket = new SocketIO(new Uri(new Uri(url), nsp), new SocketIOOptions { Path = "/socket.io" });
				_socket.OnAny((name, context) =>
				{
					// Keeps element 1 of the raw event array, the first argument after the event
					// name, replacing any earlier event of that name.
					_last[name] = JSON.Parse(context.RawText)[1];
					// The emits from inside the handler are not awaited; their tasks are
					// discarded.
					if (name == "allMemberJoined") _ = _socket.EmitAsync("playerReady", new object[] { id });
					if (name == "nextQuestion") _ = _socket.EmitAsync("submitAnswer", new object[] { id, false, "T" });
					return Task.CompletedTask;
				});
				// Blocks the constructor for up to ten seconds while the connection is made.
				_socket.ConnectAsync().Wait(TimeSpan.FromSeconds(10));
			}

			/// The data of the last event of that name, or null.
			public JSONNode this[string name] => _last.TryGetValue(name, out var data) ? data : null;

			/// <summary>
			/// Blocks for up to ten seconds so the emit is sent before the test goes on.
			/// </summary>
			public void Emit(string name, params object[] args) => _socket.EmitAsync(name, args).Wait(TimeSpan.FromSeconds(10));

			public void Dispose() => _socket.Dispose();
		}

		/// <summary>
		/// The rival's arena join payload carries its gc id, nickname, character and level as one
		/// object.
		/// </summary>
		static readonly Dictionary<string, object> RivalInArena = new Dictionary<string, object>
		{
			["gcId"] = RivalGcId, ["nickname"] = "Student Two", ["characterId"] = 3, ["level"] = 1,
		};

		[Fact]
		public void ArenaPlayersGetTheSameQuestionsAndSeeResultAndRankings()
		{
			using var s = new Session();
			// Arena results are keyed by gc id, so the local id is taken from the current gc.
			var me = UserManager.Instance.CurrentGc().id;
			var arena = ArenaManager.Instance;
			var questions = ArenaQuestionManager.Instance;
			List<ContestResult> results = null;
			// The listeners are added before connecting, so no room event is missed; the local
			// player gets ready on join and answers every question correctly.
			arena.AddOnAllMemberJoinedListener(players => arena.PlayerReady());
			arena.AddOnNextQuestionListener((n, max) =>
			{
				// Question numbers arrive 1-based and the manager's index is 0-based, so n = 1
				// selects index 0.
				questions.CurrentQuestionIndex = n - 1;
				var answer = questions.CurrentCorrectAnswer;
				arena.SubmitAnswer(new ContestAnswer(questions.IsCurrentCorrect(answer), answer));
			});
			arena.AddOnShowResultListener(r => results = r);
			using var rival = s.Rival(ActionContestQuestion.Namespace, RivalGcId);
			rival.Emit("joinRoom", RivalInArena, false);
			// The rival has already joined, so the room fills once the local player joins.
			arena.Connect(arena.TryJoinRoom);

			Assert.True(s.Game.RunUntil(() => results != null));
			// The rival's question contents from its allMemberJoined data must equal the local
			// list, in the same order.
			var rivalQuestions = rival["allMemberJoined"]["questions"].AsArray.Children.Select(q => q["content"].Value);
			Assert.Equal(rivalQuestions, questions.CurrentQuestions.Select(q => q.content));
			// OrderBy on a bool puts false first, so the local result (gcId != me is false) comes
			// first: the local player wins with 3 correct and the rival has 0.
			Assert.Equal(new[] { (me, true, 3), (RivalGcId, false, 0) },
				results.OrderBy(r => r.gcId != me).Select(r => (r.gcId, r.isWinner, r.numCorrect)));

			var rankings = ArenaRankingManager.Instance;
			// The refresh task is awaited by running frames until it completes; the single win
			// ranks the local player first.
			var refresh = rankings.RefreshRankingData();
			Assert.True(s.Game.RunUntil(() => refresh.IsCompleted));
			Assert.Equal(new[] { (me, 1, 1, true), (RivalGcId, 2, 0, false) },
				rankings.worldRankings.Select(r => (r.playerGcId, r.rank, r.winCount, r.isSelf)));
		}

		[Fact]
		public void ResumingAfterTheRoomHasClosedJoinsAFreshRoom()
		{
			using var s = new Session();
			var arena = ArenaManager.Instance;
			int joins = 0;
			ArenaRoom resumed = null;
			var started = false;
			arena.AddOnPlayerJoinedListener(p => joins++);
			arena.AddOnRefreshListener(room => resumed = room);
			arena.AddOnAllMemberJoinedListener(players => started = true);
			arena.Connect(arena.TryJoinRoom);
			Assert.True(s.Game.RunUntil(() => joins == 1));

			arena.Pause(); // alone in the room: it closes
			arena.Resume();
			// Resuming after the room closed causes a second join, and no old room comes back
			// through the refresh listener, so resumed stays null.
			Assert.True(s.Game.RunUntil(() => joins == 2));
			Assert.Null(resumed);
			// A rival joining the fresh room completes it, which fires allMemberJoined.
			using var rival = s.Rival(ActionContestQuestion.Namespace, RivalGcId);
			rival.Emit("joinRoom", RivalInArena, false);
			Assert.True(s.Game.RunUntil(() => started));
		}

		[Fact]
		public void ContestPlayersGetTheSameQuestionsAnswerThemAndSeeTheResult()
		{
			using var s = new Session();
			// Contest results are keyed by user id, unlike the arena.
			var me = UserManager.Instance.currentUser.id;
			var questions = ContestQuestionManager.Instance;
			var load = questions.RefreshQuestions();
			// Two fetches must give identical ids, contents and selections, which is what shows
			// that both players get the same questions.
			Assert.True(s.Game.RunUntil(() => load.IsCompleted));
			var first = questions.GetQuestionChoices().Select(q => (q.id, q.content, q.selections)).ToList();
			load = questions.RefreshQuestions(); // as the other player's game fetches them
			Assert.True(s.Game.RunUntil(() => load.IsCompleted));
			Assert.Equal(first, questions.GetQuestionChoices().Select(q => (q.id, q.content, q.selections)));
			var contest = ContestManager.Instance;
			List<ContestResult> results = null;
			contest.AddOnAllMemberJoinedListener(players => contest.PlayerReady());
			contest.AddOnNextQuestionListener((n, max) =>
			{
				// n is 1-based here too, so question n - 1 of the fetched list is answered.
				var question = questions.GetQuestionChoices()[n - 1];
				var answer = questions.CorrectAnswer(question);
				contest.SubmitAnswer(new ContestAnswer(questions.IsCorrect(question, answer), answer));
			});
			contest.AddOnShowResultListener(r => results = r);
			using var rival = s.Rival(ActionContestQuestion.Namespace, RivalUserId);
			// The contest join takes positional arguments rather than the arena's object.
			rival.Emit("joinRoom", RivalUserId, "student02", 3, false);

			Assert.True(s.Game.RunUntil(() => results != null));
			// Three questions are played, and the same bool ordering puts the local user first.
			Assert.Equal(3, questions.GetQuestionChoices().Count);
			Assert.Equal(new[] { (me, "student01", 3), (RivalUserId, "student02", 0) },
				results.OrderBy(r => r.uid != me).Select(r => (r.uid, r.nickname, r.numCorrect)));
		}

		[Fact]
		public void AChatMessageSentByOnePlayerReachesTheOther()
		{
			using var s = new Session();
			// Chat is entered from the hexagon map scene.
			Assert.True(s.Game.ReachScene(ScenesController.ScenesHexagonMap), s.Game.Screen);
			using var rival = s.Rival(ActionChatRoom.Namespace, RivalUserId);
			// The rival joins the lobby before the local player posts, so its handler records the
			// post.
			rival.Emit("joinRoom", "lobby", "student02");
			_ = ScenesController.ToScenes(Scenes.ChatRoom);
			Assert.True(s.Game.ReachScene(Scenes.ChatRoom));
			// The current room is private, so it is read by reflection.
			var room = typeof(ChatRoomManager).GetField("_currentRoom", BindingFlags.Instance | BindingFlags.NonPublic);
			Assert.True(s.Game.RunUntil(() => room.GetValue(ChatRoomManager.Instance) != null)); // the rooms have come

			s.Game.Type("ChatRoomManager/ifChat", "hello");
			s.Game.Click("ChatRoomManager/btnSubmit");
			Assert.True(s.Game.RunUntil(() => rival["newMessage"] != null));
			// The rival's latest newMessage carries the username and message fields.
			Assert.Equal(("student01", "hello"), (rival["newMessage"]["username"].Value, rival["newMessage"]["message"].Value));
			rival.Emit("newMessage", "lobby", "student02", "hi there");
			var chat = ChatRoomManager.Instance.txtChat;
			// The chat text contains colour markup, so the match starts at the closing color tag.
			Assert.True(s.Game.RunUntil(() => chat.text.Contains("student02</color>: hi there")), chat.text);
			Assert.Contains("student01</color>: hello", chat.text);

			s.Game.Click("ChatRoomManager/btnBack");
			Assert.True(s.Game.ReachScene(ScenesController.ScenesHexagonMap));
			// Going back to the map closes the chat namespace connection.
			Assert.False(RealtimeCenter.Instance.IsOpen(ActionChatRoom.Namespace));
		}
	}
}
