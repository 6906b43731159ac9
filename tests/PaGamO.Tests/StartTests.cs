/*
 * Drives a game harness through startup: a fresh device picks a region and reaches sign-in, and a
 * second boot on a reused home directory reaches the map.
 */
using System.IO;
using PaGamO.Player;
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
		public void PlayerKeepsTheDeviceUnderHomeSoTheSavedUserSignsInByItselfOnTheNextStart()
		{
			var home = Directory.CreateTempSubdirectory("pagamo-home").FullName;
			// Built with boot: false, then started by Boot.Start with the shared home directory.
			using (var first = new Game(boot: false))
			{
				Boot.Start(first.Server.Url, home);
				first.EnterMap();
			}
			using var second = new Game(boot: false);
			Boot.Start(second.Server.Url, home);
			// On failure, xunit reports second.Screen as the assertion message.
			Assert.True(second.ReachScene(ScenesController.ScenesHexagonMap), second.Screen);
		}
	}
}
