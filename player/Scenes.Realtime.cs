using UnityEngine.SceneManagement;

namespace PaGamO.Player
{
	/// The chat room: ChatRoomManager with its text, input and buttons (its back button goes to HexagonMap). The code names
	/// no scene for it and no screen loads it; the arena and contest managers need no scene (they make themselves on use).
	public static partial class Scenes
	{
		public const string ChatRoom = "ChatRoom";

		static partial void RegisterRealtime() => SceneManager.RegisterScene(ChatRoom, () => Root<ChatRoomManager>());
	}
}
