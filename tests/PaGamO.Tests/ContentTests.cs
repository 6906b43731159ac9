/*
 * Opens the content-choosing screen from the main menu and walks its publisher, subject, year,
 * volume and chapter lists by tapping the select button beside each shown name. It then checks the
 * doing-chapters list, the confirm prompts and the doing_sections the server saved. Pick taps
 * through a path of names, waiting each time for the loading modal to go, and Prompt reads
 * whatever confirm the screen raises.
 */
using System.Linq;
using TMPro;
using UniRx.Async;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace PaGamO.Tests
{
	/// Choosing study content (job 50): the ContentChoose screen opened from the main menu, over the stand-in's content tree.
	public class ContentTests
	{
		const string Screen = Game.MapScreens + "ContentChoose/SceneObject/ContentChooseView/";
		const string Confirm = "Persistent/ModalFactory/ModalConfirm/modalPanelObject/";

		static Game OpenScreen()
		{
			var game = new Game();
			game.EnterMap();
			Open(game);
			return game;
		}

		static void Open(Game game)
		{
			game.Click(Game.MapScreens + "MainMenu/SceneObject/MainMenu/btnContent");
			// "Example Press", the first publisher, being shown with no loading marks the screen
			// as ready.
			Assert.True(game.RunUntil(() => Shown("Example Press") != null && Idle(game)), game.Screen);
		}

		static bool Idle(Game game) => game.Find("Persistent/ModalFactory/ModalLoading/modalPanelObject") == null;

		/// <summary>
		/// Only a visible text whose parent holds a btnSelectContent child counts, so titles and
		/// other labels with the same string are skipped.
		/// </summary>
		static TMP_Text Shown(string text) => Object.FindObjectsOfType<TMP_Text>()
			.FirstOrDefault(t => t.text == text && t.gameObject.activeInHierarchy && t.transform.parent.Find("btnSelectContent") != null);

		/// Taps the item (publisher, subject, year, volume or chapter) named text, and waits for what it loads.
		static void Pick(Game game, params string[] texts)
		{
			foreach (var text in texts)
			{
				Assert.True(UIInput.Click(Shown(text).transform.parent.Find("btnSelectContent").gameObject), text);
				FrameLoop.RunFrames(5);
				Assert.True(game.RunUntil(() => Idle(game)));
			}
		}

		/// The confirm modal's message while it is shown.
		static string Prompt(Game game) => game.Find(Confirm.TrimEnd('/')) == null ? null
			: game.Find(Confirm + "message").GetComponent<TMP_Text>().text is var message && message != "" ? message : null;

		/// <summary>
		/// Chapter names in their order under the doing list.
		/// </summary>
		static string[] DoingChapters(Game game) => game.Find(Screen + "DoingChaptersView/contentContainer").GetComponentsInChildren<TMP_Text>()
			.Where(t => t.name == "textDoingChapterName").Select(t => t.text).ToArray();

		static void Leave(Game game)
		{
			game.Click(Screen + "btnBack");
			FrameLoop.RunFrames(10);
		}

		static bool BackOnMenu(Game game) => game.RunUntil(() => ScenesController.CurrentScreenName == ScenesHexagonMap.ScreenMainMenu && game.Find(Screen) == null);

		[Fact]
		public void ChosenChaptersAreSavedOnLeavingAndComeBackOnTheNextOpen()
		{
			using var game = OpenScreen();
			// One chapter is already chosen on opening; picking a path adds a second one.
			Assert.Equal(new[] { "Adding fractions" }, DoingChapters(game));
			Pick(game, "Example Press", "Mathematics", "2024", "Grade 5 Volume 2", "Comparing fractions");
			Assert.Equal(new[] { "Adding fractions", "Comparing fractions" }, DoingChapters(game));

			Leave(game);
			Assert.Equal("ContentChoose/LeaveSaveCheck", Prompt(game));
			game.Click(Confirm + "btnPositive");
			Assert.True(BackOnMenu(game), game.Screen);
			// Confirming the leave prompt saves both chapters as doing_sections [11, 12].
			Assert.Equal("[11,12]", game.Server.FindUser("student01")["doing_sections"].ToJsonString());

			Open(game);
			Assert.Equal(new[] { "Adding fractions", "Comparing fractions" }, DoingChapters(game));
		}

		[Fact]
		public void LeavingAsksOnlyWithUnsavedChangesAndExitDropsThem()
		{
			using var game = OpenScreen();
			Leave(game);
			// Leaving with no changes raises no prompt.
			Assert.Null(Prompt(game));
			Assert.True(BackOnMenu(game), game.Screen);

			Open(game);
			Pick(game, "Example Press", "Mathematics", "2024", "Grade 5 Volume 2", "Comparing fractions");
			Leave(game);
			Assert.Equal("ContentChoose/LeaveSaveCheck", Prompt(game));
			game.Click(Confirm + "btnNegative");
			Assert.True(BackOnMenu(game), game.Screen);
			// Exiting without saving sends no update_doing_sections.
			Assert.DoesNotContain(game.Server.Requests, r => r.EndsWith("/update_doing_sections"));
		}

		[Fact]
		public void AVolumeBelowThePlayersGradeAsksFirstUntilToldNotTo()
		{
			using var game = OpenScreen();
			Pick(game, "Example Press", "Mathematics", "2024", "Grade 4 Volume 1");
			// A volume below the player's grade asks first; declining sends no bv1 sections
			// request.
			Assert.Equal("ContentChoose/ImproperGrade/TipContentChoose/ImproperGrade/TipCheckContinue", Prompt(game));
			game.Click(Confirm + "btnNegative");
			FrameLoop.RunFrames(10);
			Assert.DoesNotContain(game.Server.Requests, r => r.EndsWith("/bv1/sections"));

			Pick(game, "Grade 4 Volume 1");
			// Ticking the understood toggle before accepting stops the prompt for later picks.
			game.Click(Confirm + "blockUnderstood/toggleUnderstood");
			game.Click(Confirm + "btnPositive");
			Assert.True(game.RunUntil(() => Shown("Times tables") != null && Idle(game)), game.Screen);

			foreach (var volume in new[] { "Grade 5 Volume 2", "Grade 4 Volume 1" })
			{
				// btnPrev steps back one list, so each volume is picked again and no prompt
				// appears.
				game.Click(Screen + "ContentsScrollNavigationView/btnPrev");
				Pick(game, volume);
				Assert.Null(Prompt(game));
			}
			Assert.NotNull(Shown("Long multiplication"));
		}

		[Fact]
		public void SavingDuringAMissionAsksToPauseItFirst()
		{
			using var game = new Game();
			game.EnterMap();
			var started = false;
			// The mission starts through awaited calls, so it runs as a fire-and-forget task, and
			// the started flag tells the poll when it is done.
			async UniTaskVoid StartMission()
			{
				await MissionCenter.Instance.StartMission(1);
				await MissionCenter.Instance.RefreshMissionList();
				// The loading modal is hidden by hand so Idle holds afterwards.
				ModalFactory.Instance.HideLoadingModal();
				started = true;
			}
			StartMission().Forget();
			Assert.True(game.RunUntil(() => started && MissionCenter.Instance.HasOnGoingMission()));

			Open(game);
			Pick(game, "Example Press", "Mathematics", "2024", "Grade 5 Volume 2", "Comparing fractions");
			game.Click(Screen + "DoingChaptersView/btnConfirm");
			FrameLoop.RunFrames(10);
			// Confirming chapters during a mission asks to pause it; accepting quits mission 1
			// before the chapters are saved.
			Assert.Equal("Mission/Confirm/PauseMissionToChooseContent", Prompt(game));
			game.Click(Confirm + "btnPositive");
			Assert.True(game.RunUntil(() => Idle(game)));
			Assert.Contains("POST /api/missions/quit_mission/1", game.Server.Requests);
			Assert.False(MissionCenter.Instance.HasOnGoingMission());
			Assert.True(game.RunUntil(() => game.Server.FindUser("student01")["doing_sections"]?.ToJsonString() == "[11,12]"));
		}
	}
}
