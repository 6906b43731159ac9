/*
 * Plays fights on the hexagon map against the game's server: it taps a land, attacks or trains it,
 * answers the question on the panel for its kind, and checks the result panel, the money, the
 * lands and the requests the server recorded. OnMap sets the server's QuestionOrder before
 * entering the map, so each fight of a session is asked the next kind in that list. Do turns short
 * step strings into taps or typing under the answer panel. Result and the other waits read
 * game.Screen, a text dump of what is shown, for the result panel and its money.
 */
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine.EventSystems;
using Xunit;

namespace PaGamO.Tests
{
	public class BattleTests
	{
		const string View = Game.MapScreens + "AnswerQuestion/SceneObject/", Fighting = View + "panelFighting/";

		/// Signs in and opens the map; the server's rooms ask questions of these kinds in turn.
		static Game OnMap(params string[] kinds)
		{
			var game = new Game();
			// The order must be set before EnterMap so the session picks it up.
			game.Server.QuestionOrder = kinds.ToList();
			game.EnterMap();
			game.OpenMap();
			return game;
		}

		/// Taps the land at (x, y) and attacks it (trains it when it is one's own), until the question is shown.
		static void Fight(Game game, int x = 5, int y = 5)
		{
			game.TapHexagon(x, y);
			var panel = HexagonInfoPanel.Instance;
			// Whether the land is one's own comes from the server's land list for student01, and
			// that decides train or attack.
			var own = Lands(game).Contains((x, y));
			var button = (own ? panel.btnTrain : panel.btnAttack).gameObject;
			// Waits for the info panel's level text, the chosen button being active and no
			// loading, since the panel fills in after the tap.
			game.RunUntil(() => panel.landLevel.text != "" && button.activeInHierarchy && !game.Loading);
			UIInput.Click(button);
			// textTimeRemain appearing marks that the question is on screen.
			Assert.True(game.RunUntil(() => game.Find(Fighting + "textTimeRemain") != null && !game.Loading), game.Screen);
		}

		/// Taps (or, for "path=text", types into) the objects at the steps' paths: under the answer panels, or under the fighting
		/// panel ("../").
		static void Do(Game game, params string[] steps)
		{
			foreach (var step in steps)
			{
				// A "../" step maps to the fighting panel and any other step to panelAnswer;
				// "panelEssay/essayModal/inputField=By day" types "By day" into that input, and a
				// text containing "=" would be cut at it.
				var parts = (step.StartsWith("../") ? Fighting + step.Substring(3) : Fighting + "panelAnswer/" + step).Split('=');
				// The wait is capped at 300 and does not assert by itself; a missing object fails
				// in the tap or type assertion below.
				game.RunUntil(() => game.Find(parts[0]) != null && !game.Loading, 300);
				Assert.True(parts.Length > 1 ? game.Type(parts[0], parts[1]) : game.Click(parts[0]), step + "\n" + game.Screen);
			}
		}

		/// Answers with the steps, until the result shows.
		static void Submit(Game game, params string[] steps)
		{
			Do(game, steps);
			Result(game);
		}

		static void Result(Game game) =>
			Assert.True(game.RunUntil(() => game.Screen.Contains("/panelResult/") && game.Screen.Contains("TextMoney: ")), game.Screen);

		static void BackToMap(Game game)
		{
			game.Click(View + "panelResult/BtnExit");
			// Back means the map screen is current, the question view is gone and nothing is
			// loading.
			Assert.True(game.RunUntil(() => ScenesController.CurrentScreenName == ScenesHexagonMap.ScreenMap && game.Find(View) == null && !game.Loading), game.Screen);
		}

		/// <summary>
		/// Reads a user's "lands" array of [x, y] pairs from the server, defaulting to student01.
		/// </summary>
		static (int, int)[] Lands(Game game, string account = "student01") =>
			game.Server.FindUser(account)["lands"].AsArray().Select(l => ((int)l[0], (int)l[1])).ToArray();

		static string Shown(Game game, string path) => game.Find(path)?.GetComponent<UnityEngine.UI.Text>()?.text;

		static string MoneyWon(Game game) => Shown(game, View + "panelResult/resultNoProps/TextMoney");

		[Fact]
		public void RightAnswerWinsTheLandAndWrongOneDoesNot()
		{
			using var game = OnMap("choice");
			Fight(game);
			Assert.Contains("questionBody: 3 + 4 = ? (A) 6 (B) 7 (C) 8 (D) 9", game.Screen);
			// Btn_A is the wrong choice for 3 + 4, so nothing is won and (5, 5) stays with
			// student02.
			Submit(game, "panelSelection/selections/Btn_A");
			Assert.Equal("0", MoneyWon(game));
			BackToMap(game);
			Assert.Contains((5, 5), Lands(game, "student02"));

			Fight(game);
			Submit(game, "panelSelection/selections/Btn_B");
			Assert.Equal("50", MoneyWon(game));
			BackToMap(game);
			Assert.Contains((5, 5), Lands(game));
			Assert.DoesNotContain((5, 5), Lands(game, "student02"));
			// Winning moves (5, 5) from student02 to the player; the map then shows four hexagons
			// of the player's own, money at 1050 and quota at 18.
			Assert.True(game.RunUntil(() => HexagonManager.Instance.GetHexagonsByGcId(HexagonManager.Instance.SelfGcid).Count == 4));
			Assert.Equal(1050, UserManager.Instance.CurrentGc().money);
			Assert.Equal(18, UserManager.Instance.CurrentGc().quota);
		}

		[Fact]
		public void TrainingOwnLandHealsItAndAddsToItsExp()
		{
			using var game = OnMap("true_false");
			// (0, 0) is one of student01's lands, so Fight takes the train button there.
			Fight(game, 0, 0);
			Assert.Equal("0 / 100", HexagonInfoPanel.Instance.expBar.valueText.text);
			Submit(game, "panelSelection/selections/Btn_B");
			Assert.Equal("Room/ResultPanel/HealValue", Shown(game, View + "panelResult/resultNoProps/BtnAttack/LabelAttack"));
			// Training shows a heal value of 20, with money at 1020 on the server.
			Assert.Equal("20", Shown(game, View + "panelResult/resultNoProps/BtnAttack/TextAttack"));
			Assert.Equal(1020, (int)game.Server.FindUser("student01")["gc"]["money"]);
			Assert.Contains("POST /api/rooms/train", game.Server.Requests);
			BackToMap(game);
			game.TapHexagon(0, 0);
			// The land's exp goes from 0 / 100 to 20 / 100 once the map reloads it.
			Assert.True(game.RunUntil(() => HexagonInfoPanel.Instance.expBar.valueText.text == "20 / 100"), game.Screen);
		}

		[Fact]
		public void EachFightOfASessionAsksTheNextKindOfQuestion()
		{
			using var game = OnMap("choice", "true_false", "multiple");
			Fight(game, 0, 0);
			Submit(game, "panelSelection/selections/Btn_B");
			BackToMap(game);
			Fight(game, 0, 0);
			// The second fight gets the session's second kind, a true/false statement.
			Assert.Contains("questionBody: A square has four sides.", game.Screen);
			Submit(game, "panelSelection/selections/Btn_B");
			// Two right trainings at 20 each, as in the training test above, give 1040.
			Assert.Equal(1040, (int)game.Server.FindUser("student01")["gc"]["money"]);
		}

		[Fact]
		public void ExplanationOpensFromTheResult()
		{
			using var game = OnMap("choice");
			Fight(game);
			Submit(game, "panelSelection/selections/Btn_B");
			game.Click(View + "panelResult/btnResultExplanation");
			Assert.True(game.RunUntil(() => Shown(game, View + "panelExplanation/explanationBody")?.Contains("Question/Explanation: 3 + 4 = 7.") == true), game.Screen);
			game.Click(View + "panelExplanation/btnBackToResult");
			Assert.NotNull(game.Find(View + "panelResult/BtnExit"));
		}

		/// <summary>
		/// Each row gives a kind and the steps that answer it; all rows expect 50 won and (5, 5)
		/// taken.
		/// </summary>
		[Theory]
		[InlineData("multiple", "panelMultipleSelection/selections/Btn_A", "panelMultipleSelection/selections/Btn_C", "panelMultipleSelection/btnSubmit")]
		[InlineData("fill_in", "panelDynaFillIn/selections/Btn_A", "panelDynaFillIn/fillInModal/inputField=15", "panelDynaFillIn/fillInModal/btnConfirm",
			"panelDynaFillIn/selections/Btn_B", "panelDynaFillIn/fillInModal/inputField=5", "panelDynaFillIn/fillInModal/btnConfirm", "panelDynaFillIn/btnSubmit")]
		[InlineData("essay", "panelEssay/btnAnswer", "panelEssay/essayModal/inputField=They save water.", "panelEssay/essayModal/btnConfirm", "panelEssay/btnSubmit")]
		[InlineData("reading", "../panelReading/btnNextQuestion", "panelSelection/selections/Btn_A", "panelEssay/btnAnswer", "panelEssay/essayModal/inputField=By day",
			"panelEssay/essayModal/btnConfirm", "panelEssay/btnSubmit", "../panelReading/btnSubmit")]
		[InlineData("pdf", "panelSelection/selections/Btn_C")]
		public void EachKindOfQuestionIsAnsweredOnItsPanel(string kind, params string[] steps)
		{
			using var game = OnMap(kind);
			Fight(game);
			Submit(game, steps);
			Assert.Equal("50", MoneyWon(game));
			Assert.Contains((5, 5), Lands(game));
		}

		[Fact]
		public void EmptyAnswerIsSentAsNoAnswersAndLoses()
		{
			using var game = OnMap("multiple");
			Fight(game);
			Submit(game, "panelMultipleSelection/btnSubmit");
			// Submitting a multiple choice with nothing picked sends ["NO_ANSWERS"] as the only
			// answer and loses.
			Assert.Equal("[\"NO_ANSWERS\"]", game.Server.Answers.Single());
			Assert.Equal("0", MoneyWon(game));
		}

		[Fact]
		public void RunningOutOfTimeSubmitsTimeout()
		{
			using var game = OnMap("choice");
			// The three-second limit is set before the fight so the question times out with no
			// input; Result then waits with no steps taken.
			game.Server.AnswerSeconds = 3;
			Fight(game);
			Result(game);
			Assert.Equal("[\"TIMEOUT\"]", game.Server.Answers.Single());
			Assert.Contains((5, 5), Lands(game, "student02"));
		}

		[Fact]
		public void GivingUpLeavesTheFight()
		{
			using var game = OnMap("choice");
			Fight(game);
			game.Click(Fighting + "btnQuitFighting");
			Assert.True(game.RunUntil(() => ScenesController.CurrentScreenName == ScenesHexagonMap.ScreenMap && game.Find(View) == null), game.Screen);
			Assert.Contains("POST /api/rooms/give_up", game.Server.Requests);
			// Giving up clears the user's room on the server and leaves the land with student02.
			Assert.Null(game.Server.FindUser("student01")["room"]);
			Assert.Contains((5, 5), Lands(game, "student02"));
		}

		[Fact]
		public void ExamLeftOpenResumesOnTheMapAndIsSubmittedAtOnce()
		{
			using var game = new Game();
			// The exam is started on the server before the map opens, so the map resumes it and
			// shows its question.
			game.Server.StartExam(game.Server.FindUser("student01"));
			game.EnterMap();
			game.Click(Game.MapScreens + "MainMenu/SceneObject/MainMenu/MapBlock/btnMap");
			Assert.True(game.RunUntil(() => game.Screen.Contains("questionBody: 3 + 4 = ?") && !game.Loading), game.Screen);
			Do(game, "panelSelection/selections/Btn_B", "panelSelection/selections/Btn_B");
			// Seventy frames pass after answering both questions before the question card is
			// opened to submit.
			UnityEngine.FrameLoop.RunFrames(70);
			Do(game, "../panelExam/btnQCard", "../panelQCard/btnSubmit");
			Assert.True(game.RunUntil(() => game.Modal("ModalConfirm") == "Question/Exam/ConfirmSubmitMessage"), game.Screen);
			game.Answer("ModalConfirm");
			Result(game);
			// Both answers are right: "2/2" with 60 money.
			Assert.Equal(("2/2", "60"), (Shown(game, View + "panelResult/resultExam/TextCorrect"), Shown(game, View + "panelResult/resultExam/TextMoney")));
			Assert.Contains("POST /api/rooms/resume_fight", game.Server.Requests);
		}

		[Fact]
		public void ErrorReportNeedsATypeAndAReason()
		{
			using var game = OnMap("choice");
			Fight(game);
			const string report = View + "panelErrorReport/panelReport/";
			game.Click(View + "btnErrorReport");
			UnityEngine.FrameLoop.RunFrames(2);
			game.Click(report + "btnSubmitReport");
			// A report with no type is refused first, then one with a type but no reason.
			Assert.True(game.RunUntil(() => game.Modal() == "Question/ReportTypeNeeded"), game.Screen);
			game.Answer();
			game.Click(report + "txtToggleQuestionError");
			game.Click(report + "btnSubmitReport");
			Assert.True(game.RunUntil(() => game.Modal() == "Question/ReportReasonNeeded"), game.Screen);
			game.Answer();
			game.Type(report + "ifContent", "The picture is missing");
			game.Click(report + "btnSubmitReport");
			Assert.True(game.RunUntil(() => game.Find(View + "panelErrorReport/modalReportSubmitted") != null), game.Screen);
			var sent = game.Server.ErrorReports.Single();
			// The toggled question-error type is sent as error_type_ids [2] for question 1001.
			Assert.Equal(("1001", "The picture is missing", "[2]"), ((string)sent["qid"], (string)sent["content"], sent["error_type_ids"].ToJsonString()));
		}

		[Fact]
		public void PlacementQuizComesBeforeTheMapOfItsCourse()
		{
			using var game = new Game();
			game.Server.PreQuizCourses.Add(2);
			var user = game.Server.FindUser("student01");
			// Course 2 needs a placement quiz; the user is placed on it before the region is
			// chosen and the sign-in runs.
			user["current_course_id"] = 2;
			user["gc"]["course_id"] = 2;
			user["courses"] = new JsonArray(1, 2);
			game.ChooseRegion();
			game.RunUntil(() => game.Find("SignInPanel/generalPanel/inputAccount") != null);
			game.SignIn();
			Assert.True(game.RunUntil(() => game.Screen.Contains("questionBody: Welcome! Answer two questions")), game.Screen);
			Do(game, "../panelReading/btnNextQuestion", "panelSelection/selections/Btn_B", "panelMultipleSelection/selections/Btn_A",
				"panelMultipleSelection/selections/Btn_C", "panelMultipleSelection/btnSubmit", "../panelReading/btnSubmit");
			Assert.True(game.RunUntil(() => game.Modal() == "You got 2 of 2 right. Your lands are ready!"), game.Screen);
			game.Answer();
			Assert.True(game.RunUntil(() => game.MapLoaded), game.Screen);
			// Finishing the quiz records course 2 in pre_quiz_done, and only then does the map
			// load.
			Assert.Equal("[2]", user["pre_quiz_done"].ToJsonString());
		}
	}
}
