using System;
using System.IO;
using System.Reflection;
using PaGamO.Player;
using Stubs.Server;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace PaGamO.Tests
{
	/// One run of the game as the player starts it: a fresh engine and device, the stand-in server, InitSplash loaded.
	public sealed class Game : IDisposable
	{
		public GameServer Server { get; }

		public Game(bool boot = true)
		{
			// Statics live for the whole test process, so each game resets them to what a newly
			// started game would have.
			FrameLoop.Reset();
			FreshStatics();
			// Each game gets an empty data folder, so nothing a previous game saved (such as the
			// chosen region) carries over. ChooseRegion relies on a new device asking for the
			// region.
			Application.persistentDataPath = Directory.CreateTempSubdirectory("pagamo-test").FullName;
			Server = GameServer.Start();
			// boot false leaves the server running without starting the game.
			if (boot) Boot.Start(Server.Url);
		}

		/// What a new process starts with: the scene state the game keeps in static fields.
		static void FreshStatics()
		{
			// Set through reflection because the property's setter is not public.
			typeof(ScenesController).GetProperty(nameof(ScenesController.CurrentScene)).SetValue(null, ScenesController.ScenesInit);
			ScenesController.CurrentScreenName = "";
			var status = typeof(InitSplashController).GetField("_status", BindingFlags.NonPublic | BindingFlags.Static);
			// The enum's zero value, set through reflection since the field is private.
			status.SetValue(null, Enum.ToObject(status.FieldType, 0));
			var mapState = typeof(MapSceneManager).GetField("_mapSceneState", BindingFlags.NonPublic | BindingFlags.Static);
			mapState.SetValue(null, Enum.ToObject(mapState.FieldType, 0));
			MapSceneManager.IsFirstEnterMap = MapSceneManager.IsFirstEnterCurrentMap = true;
			typeof(Application).GetProperty(nameof(Application.HasQuit)).SetValue(null, false);
			GameEventManager.Instance.Release();
			MapUtils.MapSetting = null;
			// Static event delegates and maps in these classes would otherwise keep handlers and
			// entries from the last game's objects.
			foreach (var type in new[] { typeof(HexagonManager), typeof(MapManager), typeof(CameraView) })
			foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (typeof(Delegate).IsAssignableFrom(field.FieldType)) field.SetValue(null, null);
				else if (field.GetValue(null) is System.Collections.IDictionary map) map.Clear();
			}
		}

		public string Scene => SceneManager.GetActiveScene().name;

		/// Runs frames until done (or about a simulated minute and a half has passed).
		public bool RunUntil(Func<bool> done, int frames = 6000) => FrameLoop.RunUntil(done, frames);

		public bool ReachScene(string name) => RunUntil(() => Scene == name);

		public GameObject Find(string path) => GameObject.Find(path);

		public bool Click(string path) => UIInput.Click(Find(path));

		public bool Type(string path, string text) => UIInput.Type(Find(path), text);

		/// The texts on screen, as the player's scene command shows them.
		public string Screen => ScreenText.Describe();

		/// A new device first asks for the region, then goes on to SignIn.
		public void ChooseRegion(string region = "Malaysia")
		{
			const string menu = "InitSplashController/modalChooseRegion/dropdownController/menu/";
			ReachScene(ScenesController.ScenesInit);
			// The modal opens with a scale animation; taps go in only once it is fully open.
			FrameLoop.RunFrames(30);
			var modal = Find("InitSplashController/modalChooseRegion").transform;
			// 0.99 rather than 1 leaves room for the animated scale falling just short of 1.
			RunUntil(() => modal.localScale.y > 0.99f);
			Click(menu + "toggleGroup/" + region);
			Click(menu + "btnConfirm");
		}

		public void SignIn(string account = GameServer.SeedAccount, string password = GameServer.SeedPassword)
		{
			Type("SignInPanel/generalPanel/inputAccount", account);
			Type("SignInPanel/generalPanel/inputPassword", password);
			Click("SignInPanel/btnGeneralLogin");
		}

		/// From a fresh game: chooses the region, signs in and waits until HexagonMap has loaded the world and shows MainMenu.
		public void EnterMap(string account = GameServer.SeedAccount, string password = GameServer.SeedPassword)
		{
			ChooseRegion();
			RunUntil(() => Find("SignInPanel/generalPanel/inputAccount") != null);
			SignIn(account, password);
			// The exception carries the screen's texts to show where loading stopped.
			if (!ReachScene(ScenesController.ScenesHexagonMap) || !RunUntil(() => MapLoaded)) throw new InvalidOperationException("The map did not load:\n" + Screen);
			FrameLoop.RunFrames(30);
		}

		/// The map's load chain has run: MainMenu is the screen shown and the map screen has been put away behind it.
		public bool MapLoaded => ScenesController.CurrentScreenName == ScenesHexagonMap.ScreenMainMenu
			&& Find(MapScreens + "MainMenu/SceneObject") != null && Find(MapScreens + "HexagonMap/SceneObject") == null
			&& !Loading;

		/// The message of a modal (ModalTip, ModalMessage, ModalConfirm...) while it is up, else null.
		public string Modal(string modal = "ModalTip") => Find($"Persistent/ModalFactory/{modal}/modalPanelObject") == null ? null
			: Find($"Persistent/ModalFactory/{modal}/modalPanelObject/message")?.GetComponent<TMPro.TMP_Text>()?.text;

		/// Taps the modal's button (btnPositive, btnNegative) and waits until the modal is put away.
		public void Answer(string modal = "ModalTip", string button = "btnPositive")
		{
			Click($"Persistent/ModalFactory/{modal}/modalPanelObject/{button}");
			// Waiting until the modal is gone keeps a later Modal check from reading the old
			// message.
			RunUntil(() => Modal(modal) == null);
		}

		/// The loading modal is up.
		public bool Loading => Find("Persistent/ModalFactory/ModalLoading/modalPanelObject") != null;

		public const string MapScreens = "MapSceneManager/GUIs/UI/Scenes/";

		/// From MainMenu to the map screen (the MainMenu's map button), waiting until the map is shown.
		public void OpenMap()
		{
			Click(MapScreens + "MainMenu/SceneObject/MainMenu/MapBlock/btnMap");
			if (!RunUntil(() => ScenesController.CurrentScreenName == ScenesHexagonMap.ScreenMap && Find(MapScreens + "HexagonMap/SceneObject") != null
				&& !Loading)) throw new InvalidOperationException("The map screen did not open:\n" + Screen);
			FrameLoop.RunFrames(30);
		}

		/// Taps the map where the hexagon (hx, hy) is on screen, as a finger would (the input's one-tap gesture).
		public void TapHexagon(int hx, int hy)
		{
			// Hex coordinates go to world pixels, then through the map camera to a screen point.
			// The tap is raised on the gesture directly.
			var point = CameraView.Instance.Camera.WorldToScreenPoint(new HexCoord(hx, hy).ToPix().ToVector2());
			InputManager.Instance.oneTapGesture.RaiseTapped(point);
		}

		/// Signs in, opens the map and taps Student Two's land (5, 5), waiting until its info shows.
		public void OpenStudentTwosLand()
		{
			EnterMap();
			OpenMap();
			TapHexagon(5, 5);
			if (!RunUntil(() => HexagonInfoPanel.Instance.landOwner.text == "Student Two")) throw new InvalidOperationException("Student Two's land did not open:\n" + Screen);
		}

		/// <summary>
		/// Each test's "using" stops its server here.
		/// </summary>
		public void Dispose() => Server.Dispose();
	}
}
