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
				var map = Root<MapSceneManager>().gameObject;
				MapBattle(map);
				MapItems(map);
				MapSocial(map);
				MapContent(map);
				MapPet(map);
			});
		}
	}
}
