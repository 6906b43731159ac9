// The player: the Unity player's part and no more. It starts the stand-in game server, points the game at it through
// the game's own host setting, keeps the device's data in one folder under the user's home, kept between starts
// (~/.config/unity3d/PaGamO/PaGamO), loads the first scene (InitSplash, whose script is InitSplashController), runs
// frames and takes typed commands from standard input, one a line:
//   scene            the active scene and the texts on screen
//   click PATH       taps the object at PATH (object path in the hierarchy, e.g. SignInPanel/btnGeneralLogin;
//                    name#N is the Nth of same-named siblings), a UI element or an object on the map; a click on
//                    a drop-down opens its list, PATH/list/OPTION, whose click picks that option
//   type PATH TEXT   types TEXT into the input field at PATH
//   slide PATH V     moves the slider at PATH to the value V (from its least to its most, 0 to 1 unless set)
//   tap X Y          taps the screen at pixel X,Y past the UI (the map: its centre is the land in view)
//   frames N         runs N frames
//   quit
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Stubs.Server;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace PaGamO.Player
{
	public static class Program
	{
		public static int Main()
		{
			using var server = GameServer.Start();
			Boot.Start(server.Url, Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify));
			SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine($"== scene {scene.name}");
			var lines = new BlockingCollection<string>();
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null) lines.Add(line);
				lines.CompleteAdding();
			}) { IsBackground = true }.Start();
			while (!Application.HasQuit)
			{
				FrameLoop.RunFrame();
				if (lines.TryTake(out var command, 16) && !Run(command.Trim())) break;
				if (lines.IsCompleted) break;
			}
			return 0;
		}

		/// Runs one typed command; false when the player should stop.
		public static bool Run(string command)
		{
			var parts = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0) return true;
			switch (parts[0])
			{
				case "quit":
					return false;
				case "frames":
					FrameLoop.RunFrames(parts.Length > 1 && int.TryParse(parts[1], out var n) ? n : 1);
					break;
				case "scene":
					Console.WriteLine(ScreenText.Describe());
					break;
				case "click" when parts.Length > 1:
					Console.WriteLine(ScreenText.Tap(ScreenText.Find(parts[1])) ? "clicked " + parts[1] : "nothing to click at " + parts[1]);
					break;
				case "tap" when parts.Length > 2 && float.TryParse(parts[1], out var x) && float.TryParse(parts[2], out var y):
					foreach (var tap in UnityEngine.Object.FindObjectsOfType<TouchScript.Gestures.TapGesture>()) tap.RaiseTapped(new Vector2(x, y));
					Console.WriteLine($"tapped {x} {y}");
					break;
				case "type" when parts.Length > 1:
					var text = parts.Length > 2 ? parts[2] : "";
					Console.WriteLine(UIInput.Type(ScreenText.Find(parts[1]), text) ? "typed into " + parts[1] : "no input field at " + parts[1]);
					break;
				case "slide" when parts.Length > 2 && float.TryParse(parts[2], out var value):
					var slider = ScreenText.Find(parts[1])?.GetComponent<UnityEngine.UI.Slider>();
					var movable = slider != null && slider.IsInteractable();
					if (movable) slider.value = value;
					Console.WriteLine(movable ? $"slid {parts[1]} to {slider.value}" : "no slider at " + parts[1]);
					break;
				default:
					Console.WriteLine("commands: scene | click PATH | type PATH TEXT | slide PATH V | tap X Y | frames N | quit");
					break;
			}
			return true;
		}
	}
}
