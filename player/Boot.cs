using Stubs.Server;
using UnityEngine.SceneManagement;

namespace PaGamO.Player
{
	/// The start, shared by the player and the tests: the game's host setting points at the stand-in server,
	/// the scenes are registered and the first scene is loaded (it is built at the next frame).
	public static class Boot
	{
		public const string FirstScene = ScenesController.ScenesInit;

		public static void Start(string serverUrl)
		{
			ServerDef.Host = serverUrl;
			Scenes.Register();
			SceneManager.LoadScene(FirstScene);
		}
	}
}
