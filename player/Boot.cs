using System.IO;
using Stubs.Server;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PaGamO.Player
{
	/// The start, shared by the player and the tests: the game's host setting points at the stand-in server,
	/// the scenes are registered and the first scene is loaded (it is built at the next frame). Given a home folder, the
	/// device keeps its data in it between starts, where Unity's Linux player does (~/.config/unity3d/company/product).
	public static class Boot
	{
		public const string FirstScene = ScenesController.ScenesInit;

		public static void Start(string serverUrl, string home = null)
		{
			if (home != null) Application.persistentDataPath = Path.Combine(home, ".config", "unity3d", Application.companyName, Application.productName);
			ServerDef.Host = serverUrl;
			Scenes.Register();
			SceneManager.LoadScene(FirstScene);
		}
	}
}
