/*
 * Tests of friends, messages, rankings, missions and contests run against one stub server,
 * sometimes from two clients at once. Other starts a second Game without booting and boots the
 * client against the first game's server URL, so both clients' requests and records meet in
 * first.Server. The helpers open menu screens, find list rows by their shown name, tap buttons on
 * components and wait for screen text. Checks read the screen dump, the server's request log of
 * "METHOD /path" strings, the server's user records and client singletons such as MessageCenter,
 * MissionCenter and UserManager.
 */
using System;
using System.Linq;
using Stubs.Server;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace PaGamO.Tests
{
	public class SocialTests
	{
		/// <summary>
		/// Ranks, Messages and Esport are partial paths matched inside the dump or appended to
		/// other prefixes. Friends and Missions sit under Game.MapScreens.
		/// </summary>
		const string Ranks = "PanelRanking(Clone)/slideDownPanel/scrollContentFitter/BlockRanks(Clone)/Content/", Friends = Game.MapScreens + "PanelFriends/SceneObject/",
			Missions = Game.MapScreens + "MissionPanel/SceneObject/", Messages = "MessagePanel/slideDownPanel/",
			Modals = "Persistent/ModalFactory/", Esport = "EsportActionManager/";

		// Another player signs in on the same server, on a device of their own.
		static Game Other(Game first, string account, string password)
		{
			// The second game skips its own boot, so Boot.Start can point it at the first game's
			// server before it signs in.
			var game = new Game(boot: false);
			PaGamO.Player.Boot.Start(first.Server.Url);
			game.EnterMap(account, password);
			return game;
		}

		static void OpenMenu(Game game, string item)
		{
			// The menu item is clicked in a RunUntil loop until Click succeeds, since it may not
			// exist right after btnMore. Every item other than "Friends" then waits on the
			// Missions screen.
			game.OpenMap();
			game.Click("MapMenu/btnMore");
			Assert.True(game.RunUntil(() => game.Click($"MapMenu/topMenuPanel/Content/{item}/Frame/btn{item}")), game.Screen);
			Assert.True(game.RunUntil(() => !game.Loading && game.Find(item == "Friends" ? Friends : Missions) != null), game.Screen);
		}

		/// <summary>
		/// Returns null when the list path is absent or no FriendsFrame in it shows that name.
		/// </summary>
		static FriendsFrame Frame(Game game, string list, string name) =>
			game.Find(Friends + list)?.GetComponentsInChildren<FriendsFrame>().FirstOrDefault(f => f.txtName.text == name);

		/// <summary>
		/// Clicks the component's GameObject, so the test can pass a row's button field straight
		/// in.
		/// </summary>
		static bool Tap(Component button) => UIInput.Click(button.gameObject);

		static bool Shows(Game game, string text) => game.RunUntil(() => game.Screen.Contains(text));

		static void Confirm(Game game) => game.Click(Modals + "ModalConfirm/modalPanelObject/btnPositive");

		[Fact]
		public void AFriendRequestSentByOnePlayerIsAcceptedByTheOther()
		{
			using var first = new Game();
			// The extra player is added to the server before the first client enters the map.
			first.Server.AddUser("student03", "password3", "Student Three", 2, "[[8,8,1]]");
			first.EnterMap();
			OpenMenu(first, "Friends");
			first.Type(Friends + "tabAddFriend/ifSearch", "three");
			first.Click(Friends + "tabAddFriend/btnSearch");
			Assert.True(first.RunUntil(() => Frame(first, "tabAddFriend/searchPanel/listSearches", "Student Three") != null), first.Screen);
			// The invitation is sent from the useButton child of the search row's btnWhole.
			Tap(Frame(first, "tabAddFriend/searchPanel/listSearches", "Student Three").btnWhole.transform.Find("useButton"));
			Assert.True(Shows(first, "ModalTip/modalPanelObject/message: Friends/InvitationSent"), first.Screen);

			using var other = Other(first, "student03", "password3");
			OpenMenu(other, "Friends");
			// On the other client, the request row's btnLeft accepts the invitation from Student
			// One.
			Tap(Frame(other, "tabAddFriend/requestPanel/listRequests", "Student One").btnLeft);
			Assert.True(Shows(other, "ModalTip/modalPanelObject/message: Friends/InvitationAccepted"), other.Screen);
			Assert.True(other.RunUntil(() => Frame(other, "tabFriends/listFriends", "Student One") != null), other.Screen);
			// The acceptance is also checked in the server's record of student03's friends.
			Assert.Contains(101, first.Server.FindUser("student03")["friends"].AsArray().Select(id => (int)id));
		}

		[Fact]
		public void EnergyGoesToAFriendOnceAndTheFriendTakesIt()
		{
			using var first = new Game();
			first.EnterMap();
			OpenMenu(first, "Friends");
			// btnRight on a friend row sends energy, and the button must become non-interactable
			// afterwards.
			var send = Frame(first, "tabFriends/listFriends", "Student Two").btnRight;
			Assert.True(Tap(send));
			Assert.True(first.RunUntil(() => !send.interactable));
			// A second tap and 30 frames later, the log must still hold exactly one send_energy
			// request, so the energy went once.
			Tap(send);
			FrameLoop.RunFrames(30);
			Assert.Single(first.Server.Requests, r => r == "PUT /friends/send_energy");

			using var other = Other(first, "student02", "password2");
			OpenMenu(other, "Friends");
			// The receiver takes the energy with btnLeft, and its gc quota must reach the asserted
			// value.
			Assert.True(Tap(Frame(other, "tabFriends/listFriends", "Student One").btnLeft));
			Assert.True(other.RunUntil(() => UserManager.Instance.CurrentGc().quota == 21), other.Screen);
		}

		[Fact]
		public void AFriendIsLocatedOnTheMapAndCanBeUnfriended()
		{
			using var game = new Game();
			game.EnterMap();
			OpenMenu(game, "Friends");
			// The path runs from the profile to the friend's land on the map, then back to the
			// profile from the hexagon panel's player button, and only there is the friend
			// deleted.
			Tap(Frame(game, "tabFriends/listFriends", "Student Two").btnProfile);
			Assert.True(Shows(game, "OtherUserInfoPanel/txtGcId: Student Two"), game.Screen);
			game.Click("OtherUserInfoPanel/btnLocation");
			Assert.True(game.RunUntil(() => HexagonInfoPanel.Instance.landOwner.text == "Student Two"), game.Screen);
			game.Click("HexagonInfoPanel/btnPlayer");
			Assert.True(Shows(game, "OtherUserInfoPanel/txtGcId: Student Two"), game.Screen);
			game.Click("OtherUserInfoPanel/btnDelete");
			Confirm(game);
			Assert.True(Shows(game, "ModalTip/modalPanelObject/message: Friends/FriendDeleted"), game.Screen);
			// Deletion is checked on the server record of student01, not only in the UI.
			Assert.Empty(game.Server.FindUser("student01")["friends"].AsArray());
		}

		[Fact]
		public void PrivateMessagesAreReadThenDeletedForGood()
		{
			using var game = new Game();
			game.EnterMap();
			OpenMessages(game);
			Assert.True(Shows(game, "messageItem/textTitle: Your adventure begins"), game.Screen);
			game.Click(Messages + "messages/messageItem/btnUnread");
			Assert.True(Shows(game, "modalMsgDetail/txtContent: Your first lands are waiting for you on the map."), game.Screen);
			game.Click(Messages + "modalMsgDetail/btnDelete");
			Confirm(game);
			Assert.True(Shows(game, "ModalMessage/modalPanelObject/message: Map/MessageDeleted"), game.Screen);
			// Once deleted, no message title may remain in the dump.
			Assert.DoesNotContain("messageItem/textTitle", game.Screen);
			// A forced refresh is awaited through its task's IsCompleted, so the empty list
			// reflects the server, not only the local copy.
			var refresh = MessageCenter.Instance.ForceRefreshAllMessages();
			Assert.True(game.RunUntil(() => refresh.IsCompleted));
			Assert.Empty(MessageCenter.Instance.GetPrivateMessages());
		}

		[Fact]
		public void AMessageDeletedFromTheListIsTheOneTheServerDeletes()
		{
			using var first = new Game();
			first.OpenStudentTwosLand();
			first.Click("HexagonInfoPanel/btnMessage");
			// Sending one preset message lowers the shown remaining count from 3 to 2.
			Assert.True(Shows(first, "modalSendMessage/txtRemain: 3"), first.Screen);
			Tap(first.Find("SendMessagePanel/modalSendMessage/scrollerContent").GetComponentInChildren<SendMessageItem>().btnSendMessage);
			Assert.True(Shows(first, "modalSendMessage/txtRemain: 2"), first.Screen);

			using var game = Other(first, "student02", "password2");
			OpenMessages(game);
			// Waits for a cloned row, meaning a second message is listed. The top row's message is
			// then taken as the one to delete.
			Assert.True(game.RunUntil(() => game.Find(Messages + "messages/messageItem(Clone)") != null), game.Screen);
			var top = game.Find(Messages + "messages/messageItem").GetComponent<MessageItem>().GetMessage();
			game.Click(Messages + "messages/messageItem/btnUnread");
			game.Click(Messages + "modalMsgDetail/btnClose");
			// The row's delete button is retried until clickable after the detail closes.
			Assert.True(game.RunUntil(() => game.Click(Messages + "messages/messageItem/btnDelete")), game.Screen);
			Confirm(game);
			Assert.True(Shows(game, "ModalMessage/modalPanelObject/message: Map/MessageDeleted"), game.Screen);
			var refresh = MessageCenter.Instance.ForceRefreshAllMessages();
			Assert.True(game.RunUntil(() => refresh.IsCompleted));
			// After a refresh, the deleted id is gone and exactly one private message remains.
			Assert.DoesNotContain(MessageCenter.Instance.GetPrivateMessages(), m => m.id == top.id);
			Assert.Single(MessageCenter.Instance.GetPrivateMessages());
		}

		static void OpenMessages(Game game)
		{
			game.OpenMap();
			game.Click("UserInfo/btnMessage");
			Assert.True(game.RunUntil(() => game.Click(Messages + "tabs/togglePrivateMsg")), game.Screen);
		}

		[Fact]
		public void APresetMessageReachesTheOtherPlayerUntilNoQuotaIsLeft()
		{
			using var game = new Game();
			// The quota is set on the server before the land is opened, so the send panel starts
			// at 1.
			game.Server.MessageQuota = 1;
			game.OpenStudentTwosLand();
			game.Click("HexagonInfoPanel/btnMessage");
			Assert.True(Shows(game, "modalSendMessage/txtRemain: 1"), game.Screen);
			var hello = game.Find("SendMessagePanel/modalSendMessage/scrollerContent").GetComponentsInChildren<SendMessageItem>().First(i => i.txtMessage.text == "Hello!");
			Tap(hello.btnSendMessage);
			Assert.True(Shows(game, "modalSendMessage/txtRemain: 0"), game.Screen);
			// The second send is refused with NoQuota, and the log holds one send request, so the
			// refusal happened without another request.
			Tap(hello.btnSendMessage);
			Assert.True(Shows(game, "ModalMessage/modalPanelObject/message: Map/SendMessage/NoQuota"), game.Screen);
			Assert.Single(game.Server.Requests, r => r == "POST /private_msgs/send_msg_with_receiver_gc_id");

			using var other = Other(game, "student02", "password2");
			OpenMessages(other);
			// The receiving player sees the sent message in their own private list.
			Assert.True(Shows(other, "textTitle: A message from StudentOne"), other.Screen);
		}

		[Fact]
		public void RankingsListPlayersWithListedWordsInNamesMasked()
		{
			using var game = new Game();
			// "Stupid Sam" shows as "****** Sam": the six letters of the listed word become six
			// asterisks, and the rest of the name is kept.
			game.Server.AddUser("student03", "password3", "Stupid Sam", 2, "[[8,8,1],[8,9,1],[9,8,1],[9,9,1]]");
			game.EnterMap();
			game.OpenMap();
			game.Click("UserInfo/btnRanking");
			// Sam is first on the default list. After toggleAnswerRank, the same masked name is
			// third.
			Assert.True(Shows(game, Ranks + "RankNo1(Clone)/textNickname: ****** Sam"), game.Screen);
			Assert.Contains(Ranks + "RankNo2(Clone)/textNickname: Student One", game.Screen);
			game.Click("PanelRanking(Clone)/slideDownPanel/toggleAnswerRank");
			Assert.True(Shows(game, Ranks + "RankNo3(Clone)/textNickname: ****** Sam"), game.Screen);
		}

		// Opens the mission's detail from the mission screen and taps one of its buttons (btnStart, btnParse, btnComplete).
		static void MissionAction(Game game, string mission, string button)
		{
			// The mission menu is only opened when the missions screen is not already shown, so
			// repeated calls reuse the screen.
			if (game.Find(Missions) == null) OpenMenu(game, "Mission");
			MissionItem item = null;
			// The assignment inside the lambda keeps the found MissionItem. RunUntil retries until
			// a row with a Text equal to the title exists.
			Assert.True(game.RunUntil(() => (item = game.Find(Missions + "missionItemParent").GetComponentsInChildren<MissionItem>()
				.FirstOrDefault(i => i.GetComponentsInChildren<UnityEngine.UI.Text>().Any(t => t.text == mission))) != null), game.Screen);
			Tap(item.transform.Find("frameNormal"));
			// Waits for the detail panel's scale to reach one before pressing a button inside it.
			Assert.True(game.RunUntil(() => game.Find(Missions + "detailPanel")?.transform.localScale == Vector3.one), game.Screen);
			Assert.True(game.Click(Missions + $"detailPanel/{button}/useButton"), game.Screen);
		}

		/// <summary>
		/// Null means the mission with that id is no longer in the world category. Otherwise the
		/// status text is returned, such as "start" or "suspend".
		/// </summary>
		static string Status(Game game, int id) =>
			MissionCenter.Instance.GetMissionsByCategory("world").FirstOrDefault(m => m.id == id)?.status.ToString();

		[Fact]
		public void MissionsStartPauseAndFinish()
		{
			using var game = new Game();
			game.EnterMap();
			MissionAction(game, "Answer five questions", "btnStart");
			Assert.True(Shows(game, "ModalMessage/modalPanelObject/message: Mission/Tip/LetsFighting"), game.Screen);
			// Starting a mission also closes the missions screen.
			Assert.True(game.RunUntil(() => Status(game, 1) == "start" && game.Find(Missions) == null), game.Screen);
			MissionAction(game, "Answer five questions", "btnParse");
			Confirm(game);
			Assert.True(game.RunUntil(() => Status(game, 1) == "suspend"), game.Screen);
			MissionAction(game, "Own three lands", "btnComplete");
			Assert.True(Shows(game, "ModalRewardTip/modalPanelObject/message: P_EnergyPill1"), game.Screen);
			// After completion, mission 2 drops out of the world list.
			Assert.Null(Status(game, 2));
		}

		[Fact]
		public void AMissionTheServerNoLongerCountsCompleteLeavesTheScreenUsable()
		{
			using var game = new Game();
			game.EnterMap();
			OpenMenu(game, "Mission");
			Assert.True(game.RunUntil(() => MissionCenter.Instance.GetMissionsByCategory("world").Any(m => m.id == 2 && m.IsComplete())), game.Screen);
			// A land is removed on the server after the client counts mission 2 complete, so the
			// finish request meets a mission the server no longer counts complete.
			game.Server.FindUser("student01")["lands"].AsArray().RemoveAt(0);
			MissionAction(game, "Own three lands", "btnComplete");
			// The screen must come out of loading after the finish request, and the mission must
			// stay listed.
			Assert.True(game.RunUntil(() => game.Server.Requests.Contains("POST /mission/finish_mission") && !game.Loading), game.Screen);
			Assert.NotNull(Status(game, 2));
		}

		[Fact]
		public void StartingAMissionWhileAnotherIsUnderWayPausesThatOneFirst()
		{
			using var game = new Game();
			game.EnterMap();
			MissionAction(game, "Answer five questions", "btnStart");
			Assert.True(game.RunUntil(() => Status(game, 1) == "start" && game.Find(Missions) == null), game.Screen);
			MissionAction(game, "Win two battles", "btnStart");
			// Starting a second mission while one runs asks first, and confirming suspends mission
			// 1 and starts mission 3.
			Assert.True(Shows(game, "ModalConfirm/modalPanelObject/message: Mission/Tip/PauseMissionBeforeStart"), game.Screen);
			Confirm(game);
			Assert.True(game.RunUntil(() => Status(game, 3) == "start"), game.Screen);
			Assert.Equal("suspend", Status(game, 1));
		}

		[Fact]
		public void ContestCountsDownThenShowsLiveRanksTheContestRankingAndTheResult()
		{
			using var game = new Game();
			var user = game.Server.FindUser("student01");
			user["courses"].AsArray().Add(GameServer.ContestCourseId);
			user["current_course_id"] = GameServer.ContestCourseId;
			user["gc"]["course_id"] = GameServer.ContestCourseId;
			(game.Server.ContestStartsIn, game.Server.ContestLasts) = (TimeSpan.FromSeconds(8), TimeSpan.FromSeconds(1));
			game.EnterMap();
			Assert.Matches("hintBoard/board/esportHintCountDown: [1-8]", game.Screen);
			game.Click(Esport + "esportPanel/btnLiveRanking");
			Assert.True(Shows(game, "PanelLiveRanking/rank1/txtName: Student One"), game.Screen);
			game.OpenMap();
			game.Click("UserInfo/btnRanking");
			Assert.True(Shows(game, Ranks + "RankNo1(Clone)/textNickname: Student One"), game.Screen);
			// The ranking list for the contest course is fetched through the contest rankings
			// request.
			Assert.Contains("GET /api/rankings/contest/50/normal", game.Server.Requests);
			// The long limit lets the countdown and the contest run out before the result screen
			// appears.
			Assert.True(game.RunUntil(() => game.Find(Esport + "resultController/ownName") != null, 20000), game.Screen);
			Assert.True(Shows(game, Esport + "resultController/rankingPanel/top1/TeamName: Student One"), game.Screen);
		}
	}
}
