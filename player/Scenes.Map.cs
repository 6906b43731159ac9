using UnityEngine;
using UnityEngine.SceneManagement;

namespace PaGamO.Player
{
	/// The map scene and its screens.
	public static partial class Scenes
	{
		static void RegisterMapScenes()
		{
			SceneManager.RegisterScene(ScenesController.ScenesHexagonMap, () =>
			{
				Root<MapSceneManager>();
			});
		}
	}
}
