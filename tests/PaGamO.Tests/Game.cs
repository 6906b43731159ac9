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
			FrameLoop.Reset();
			FreshStatics();
			Application.persistentDataPath = Directory.CreateTempSubdirectory("pagamo-test").FullName;
			Server = GameServer.Start();
			if (boot) Boot.Start(Server.Url);
		}

		/// What a new process starts with: the scene state the game keeps in static fields.
		static void FreshStatics()
		{
			typeof(ScenesController).GetProperty(nameof(ScenesController.CurrentScene)).SetValue(null, ScenesController.ScenesInit);
			ScenesController.CurrentScreenName = "";
			var status = typeof(InitSplashController).GetField("_status", BindingFlags.NonPublic | BindingFlags.Static);
			status.SetValue(null, Enum.ToObject(status.FieldType, 0));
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
			FrameLoop.RunFrames(30);
			var modal = Find("InitSplashController/modalChooseRegion").transform;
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

		public void Dispose() => Server.Dispose();
	}
}
