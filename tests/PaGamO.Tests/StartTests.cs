using Xunit;

namespace PaGamO.Tests
{
	public class StartTests
	{
		[Fact]
		public void NewDeviceAsksRegionThenLandsInSignIn()
		{
			using var game = new Game();
			Assert.True(game.ReachScene(ScenesController.ScenesInit));
			game.ChooseRegion();
			Assert.True(game.ReachScene(ScenesController.ScenesSignIn));
			Assert.Equal("Malaysia", PreferenceManager.Region);
		}

		[Fact]
		public void SavedUserSignsInByItselfOnTheNextStart()
		{
			using (var first = new Game())
			{
				first.ChooseRegion();
				Assert.True(first.ReachScene(ScenesController.ScenesSignIn));
				first.RunUntil(() => first.Find("SignInPanel/generalPanel/inputAccount") != null);
				first.SignIn();
				Assert.True(first.ReachScene(ScenesController.ScenesHexagonMap), first.Screen);
			}
			var prefs = UnityEngine.Application.persistentDataPath;
			using var second = new Game(boot: false);
			UnityEngine.Application.persistentDataPath = prefs;
			PaGamO.Player.Boot.Start(second.Server.Url);
			Assert.True(second.ReachScene(ScenesController.ScenesHexagonMap), second.Screen);
		}
	}
}
