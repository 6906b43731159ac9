/*
 * End-to-end tests drive the game through the Game harness: they click scene paths, run frames
 * until a condition holds, then check the screen dump, the pet's AI state and the stub server's
 * user record. The helpers build on one another. InPetCourse edits the seed account's course
 * fields on the server and enters MainMenu, AtPetChoice carries on to the pet choice panel, and
 * DogOnMap gives the account a dog and waits for its object. The pet's behaviour is read through a
 * private AiState field by reflection and compared by the state's type name. The parental gate
 * tests work out the arithmetic answer from the modal text to pick the right or wrong button.
 */
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Stubs.Server;
using TMPro;
using UnityEngine;
using Xunit;

namespace PaGamO.Tests
{
	public class PetTests
	{
		/// <summary>
		/// Each path constant ends in "/" so that a child name can be appended. Where the node
		/// itself is needed, as in the glow test, the slash is trimmed off.
		/// </summary>
		const string Menu = Game.MapScreens + "MainMenu/SceneObject/MainMenu/";
		const string Tutorials = Menu + "GameTutorialController/";
		const string Dialogue = "MapSceneManager/CanvasPartner/PanelPartnerDialogue(Clone)/panel/panelDialogue/";
		const string Choose = "MapSceneManager/CanvasPartner/PanelPartnerChoose(Clone)/Panel/";
		const string Confirm = "Persistent/ModalFactory/ModalConfirm/modalPanelObject/";

		/// <summary>
		/// The field is looked up on the PartnerAI.IPartnerAi type as a non-public instance field.
		/// If that lookup finds nothing, GetField returns null and every State call throws.
		/// </summary>
		static readonly FieldInfo AiState = typeof(PartnerAI.IPartnerAi).GetField("AiState", BindingFlags.NonPublic | BindingFlags.Instance);

		/// <summary>
		/// Returns the runtime type name of the current state object, such as "IdleAIState", or
		/// null when the field holds null. Tests therefore compare against class names and depend
		/// on them staying as written.
		/// </summary>
		static string State(GameObject pet) => AiState.GetValue(pet.GetComponent<PartnerAi>())?.GetType().Name;

		/// Student01 in the course whose parameters switch on the tutorial, course music and the intro video, on MainMenu.
		static Game InPetCourse()
		{
			var game = new Game();
			// The edits go to the server's record of the seed account before EnterMap, so they are
			// already in place when the client enters. The course id goes into current_course_id,
			// the gc entry and the courses list.
			var user = game.Server.FindUser(GameServer.SeedAccount);
			user["current_course_id"] = GameServer.PetCourseId;
			user["gc"]["course_id"] = GameServer.PetCourseId;
			user["courses"].AsArray().Add(GameServer.PetCourseId);
			game.EnterMap();
			return game;
		}

		/// Student01, who has a dog, goes from MainMenu to the map, where the dog appears on the own land.
		static GameObject DogOnMap(Game game)
		{
			// The dog is set on the server record first, and only then does EnterMap run, so the
			// map is entered with pet_info already present.
			game.Server.FindUser(GameServer.SeedAccount)["gc"]["pet_info"] = new JsonObject { ["name"] = "dog" };
			game.EnterMap();
			game.Click(Menu + "MapBlock/btnMap");
			// If RunUntil gives up, the second Find returns null, and the caller fails on its
			// first use of the pet.
			game.RunUntil(() => game.Find("MapSceneManager/PartnerManager/PartnerContainer/dog") != null);
			return game.Find("MapSceneManager/PartnerManager/PartnerContainer/dog");
		}

		/// <summary>
		/// Uses the position of the pet's first child, not its root transform, as the point that
		/// touches aim at.
		/// </summary>
		static Vector2 OnScreen(GameObject pet) => CameraView.Instance.Camera.WorldToScreenPoint(pet.transform.GetChild(0).position);

		static void Tap(GameObject pet)
		{
			// Press and release each get a frame of their own, so input sees a down and an up in
			// separate frames.
			Input.Touch(OnScreen(pet));
			FrameLoop.RunFrame();
			Input.Release();
			FrameLoop.RunFrame();
		}

		/// A new player in the pet course goes to the map, past the captain's welcome, to the choice of a pet.
		static Game AtPetChoice()
		{
			var game = InPetCourse();
			game.Click(Menu + "MapBlock/btnMap");
			// The screen dump is passed as the failure message, so a timeout prints what was shown
			// instead.
			Assert.True(game.RunUntil(() => game.Screen.Contains(Dialogue + "textDialogue: Welcome to the island, Student One ! I am the captain.")), game.Screen);
			// Two Next clicks page through the captain's welcome. AtPetChoice then waits until the
			// right-hand partner button exists.
			game.Click(Dialogue + "btnNext");
			game.Click(Dialogue + "btnNext");
			game.RunUntil(() => game.Find(Choose + "MiddleGroup/partnerFrameR/PartnerBtn") != null);
			return game;
		}

		[Fact]
		public void NewPlayerChoosesAPetOnEnteringTheMap()
		{
			using var game = AtPetChoice();
			// The right-hand frame holds the cat, and the tests pick it through that frame.
			Assert.Equal("Cat", game.Find(Choose + "MiddleGroup/partnerFrameR/PartnerName").GetComponent<UnityEngine.UI.Text>().text);
			game.Click(Choose + "MiddleGroup/partnerFrameR/PartnerBtn");
			// Confirm is only clicked once its Button is interactable, that is after the pick has
			// been taken.
			game.RunUntil(() => game.Find(Choose + "BottomGroup/btnConfirm").GetComponent<UnityEngine.UI.Button>().interactable);
			game.Click(Choose + "BottomGroup/btnConfirm");
			Assert.True(game.RunUntil(() => game.Screen.Contains("A fine choice!")));
			game.Click(Dialogue + "btnNext");
			Assert.True(game.RunUntil(() => game.Screen.Contains(Dialogue + "textDialogue: Meow! I am your cat.")));
			// The server stores the pet name in lower case, "cat", while the panel shows "Cat".
			Assert.Equal("cat", (string)game.Server.FindUser(GameServer.SeedAccount)["gc"]["pet_info"]["name"]);
			Assert.NotNull(game.Find("MapSceneManager/PartnerManager/PartnerContainer/cat"));
		}

		[Fact]
		public void ConfirmingAsSoonAsTheGlowEndsStillTakesThePickedPet()
		{
			using var game = AtPetChoice();
			// The pick lands just after a glow step, so the glow's next turn (0.4 s on) opens confirm before the pick is stored.
			var glowOrder = typeof(PartnerChooseController).GetField("_glowOrder", BindingFlags.NonPublic | BindingFlags.Instance);
			// The controller is found from the choice panel node, on that node or one of its
			// parents.
			var chooser = game.Find(Choose.TrimEnd('/')).GetComponentInParent<PartnerChooseController>();
			// Waits for the private glow counter to reach 1 before picking, which sets up the
			// timing described above.
			Assert.True(game.RunUntil(() => (int)glowOrder.GetValue(chooser) == 1));
			game.Click(Choose + "MiddleGroup/partnerFrameR/PartnerBtn");
			game.RunUntil(() => game.Find(Choose + "BottomGroup/btnConfirm").GetComponent<UnityEngine.UI.Button>().interactable);
			game.Click(Choose + "BottomGroup/btnConfirm");
			Assert.True(game.RunUntil(() => game.Screen.Contains("A fine choice!")), game.Screen);
			Assert.Equal("cat", (string)game.Server.FindUser(GameServer.SeedAccount)["gc"]["pet_info"]["name"]);
		}

		[Fact]
		public void PetWalksSpeaksWhenTappedAndCanBeCarriedOverItsLand()
		{
			using var game = new Game();
			var pet = DogOnMap(game);
			// The dog first walks and then goes idle. The tap is only made once it is idle.
			Assert.True(game.RunUntil(() => State(pet) == "MovingAIState"));
			Assert.True(game.RunUntil(() => State(pet) == "IdleAIState"));
			Tap(pet);
			Assert.Equal("SpeakingAIState", State(pet));
			Assert.True(game.RunUntil(() => game.Screen.Contains(Dialogue + "textDialogue: Woof! Let us win more land today!")));
			game.Click(Dialogue + "btnNext");
			game.Click(Dialogue + "btnNext");
			// After the two Next clicks close the dialogue, the pet must have left the speaking
			// state.
			Assert.NotEqual("SpeakingAIState", State(pet));

			game.RunUntil(() => State(pet) == "IdleAIState");
			// Picks the first hexagon of the player's own land whose centre lies more than 1 unit
			// from the pet, so a successful drag shows up as a real move.
			var target = HexagonManager.Instance.GetHexagonsByGcId(HexagonManager.Instance.SelfGcid).Values.First(h => (h.PixCoord.ToVector3() - pet.transform.position).magnitude > 1);
			// The touch is held, not released, until the pet enters DraggedAIState. RunUntil is
			// given a limit of 120 here.
			Input.Touch(OnScreen(pet));
			Assert.True(game.RunUntil(() => State(pet) == "DraggedAIState", 120));
			// Moves the held touch to the target's screen point and runs 10 frames before
			// releasing, so the drag can follow the finger.
			Input.Touch(CameraView.Instance.Camera.WorldToScreenPoint(target.PixCoord.ToVector3()));
			FrameLoop.RunFrames(10);
			Input.Release();
			Assert.True(game.RunUntil(() => State(pet) == "IdleAIState", 120));
			// Within 0.01 of the hexagon centre means the dropped pet ends on that hexagon's
			// point.
			Assert.True((pet.transform.position - target.PixCoord.ToVector3()).magnitude < 0.01f);
		}

		[Fact]
		public void PetPlayingWithAToyStopsWhenThePlayerCancels()
		{
			using var game = new Game();
			var pet = DogOnMap(game);
			var gc = game.Server.FindUser(GameServer.SeedAccount)["gc"];
			// The pet_action entry is written straight into the server's gc record, with action
			// playing_toy and an x, y pair in data.
			gc["pet_action"] = JsonNode.Parse("""{"action":"playing_toy","ended_at":1900000000,"data":{"x":0,"y":1}}""");
			var effect = pet.transform.Find("PartnerEffect").GetComponent<SpriteRenderer>();
			// Waits for the toy state and the enabled PartnerEffect renderer together, so the
			// cancel starts from a fully shown play.
			Assert.True(game.RunUntil(() => State(pet) == "ToyPlayingAIState" && effect.enabled));
			Tap(pet);
			// Tapping a playing pet asks for confirmation, and the dump shows that message as its
			// key.
			Assert.Contains(Confirm + "message: Map/Partner/ConfirmCancelPlaying", game.Screen);
			game.Click(Confirm + "btnPositive");
			// After confirming, three things must hold: the server has cleared pet_action, the pet
			// has left the toy state, and the effect is hidden. The request log must also hold the
			// cancel call.
			Assert.True(game.RunUntil(() => gc["pet_action"] == null && State(pet) != "ToyPlayingAIState" && !effect.enabled));
			Assert.Contains("POST /gc/current_pet/cancel_action", game.Server.Requests);
		}

		[Fact]
		public void HelpOpensSupportChatHelpCentreAndTheTutorialAgain()
		{
			using var game = InPetCourse();
			game.Click(Menu + "btnHelp");
			game.Click(Menu + "modalHelp/btnIntercom");
			// AppIntercom.IsOpen and Application.LastOpenedUrl record what the help buttons did,
			// so no chat or browser is needed.
			Assert.True(AppIntercom.IsOpen);
			game.Click(Menu + "modalHelp/btnHelp");
			Assert.Equal(ServerDef.HelpHost, Application.LastOpenedUrl);
			game.Click(Menu + "modalHelp/btnTutorial");
			// The tutorial list must show the video item before the tutorial item is clicked.
			Assert.Contains(Tutorials + "TutorialsList/btnItemVideo [button]", game.Screen);
			game.Click(Tutorials + "TutorialsList/btnItemTutorial");
			Assert.True(game.RunUntil(() => TutorialManager.Instance.IsDoingTutorial()));
		}

		[Fact]
		public void CourseMusicAndIntroVideoComeFromTheCourseParameters()
		{
			using var game = InPetCourse();
			// Expected media paths are file URLs under the Data folder of persistentDataPath.
			var data = "file://" + Application.persistentDataPath + "/Data/";
			game.Click(Menu + "btnHelp");
			game.Click(Menu + "modalHelp/btnTutorial");
			game.Click(Tutorials + "TutorialsList/btnItemVideo");
			Assert.True(game.RunUntil(() => game.Screen.Contains(Tutorials + "ModalTutorialSuccess/successedTip: MainMenu/Tutorial/SuccessForVideo")));
			// After the video's success tip, no loading may still be running.
			Assert.False(game.Loading);
			Assert.Equal(data + "island_intro_story.mp4", Handheld.LastMoviePath);
			game.Click(Menu + "MapBlock/btnMap");
			// The music clip is only checked once it is set after moving to the map. Its name is
			// the full file URL.
			Assert.True(game.RunUntil(() => AudioController.Instance.audioSourceBgMusic.clip != null));
			Assert.Equal(data + "island_map_bgm.ogg", AudioController.Instance.audioSourceBgMusic.clip.name);
		}

		// The gate's question "( a + b ) x c = ?" and the confirm button that shows its answer (or the other one).
		static string GateButton(Game game, bool right)
		{
			// The captures are the three integers of "( a + b ) x c". For "( 2 + 3 ) x 4" the
			// answer is (2 + 3) * 4 = 20, compared as the text "20". Without a match, the groups
			// are empty and int.Parse throws.
			var question = Regex.Match(game.Find(Confirm + "message").GetComponent<TMP_Text>().text, @"\( (\d+) \+ (\d+) \) x (\d+)");
			var answer = ((int.Parse(question.Groups[1].Value) + int.Parse(question.Groups[2].Value)) * int.Parse(question.Groups[3].Value)).ToString();
			// Of btnPositive and btnNegative, returns the first one whose label equality with the
			// answer equals right. If neither fits, First throws.
			return new[] { "btnPositive", "btnNegative" }.Select(b => Confirm + b)
				.First(b => (game.Find(b).GetComponentInChildren<TMP_Text>().text == answer) == right);
		}

		[Fact]
		public void ParentalGateLetsTheRightAnswerThrough()
		{
			using var game = new Game();
			// The gate is only shown after the persistent ModalFactory exists, since the gate's
			// modal lives under it.
			game.RunUntil(() => game.Find("Persistent/ModalFactory") != null);
			var passed = false;
			ParentalGateManager.Instance.ShowParentalGate(() => passed = true);
			// Click returns whether the click happened, and the success callback must have run
			// synchronously by the next line.
			Assert.True(game.Click(GateButton(game, right: true)));
			Assert.True(passed);
		}

		[Fact]
		public void ParentalGateRefusesAWrongAnswer()
		{
			using var game = new Game();
			game.RunUntil(() => game.Find("Persistent/ModalFactory") != null);
			bool passed = false, refused = false;
			ParentalGateManager.Instance.ShowParentalGate(() => passed = true, () => refused = true);
			game.Click(GateButton(game, right: false));
			// A wrong answer shows the IncorrectAnswer tip. The refused callback is checked after
			// dismissing it, and the success one must stay unset.
			game.RunUntil(() => game.Screen.Contains("ModalTip/modalPanelObject/message: ParentalGate/Tip/IncorrectAnswer"));
			game.Click("Persistent/ModalFactory/ModalTip/modalPanelObject/btnPositive");
			Assert.False(passed);
			Assert.True(refused);
		}
	}
}
