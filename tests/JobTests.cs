using Xunit;

namespace Tests
{
	public class JobTests
	{
		[Fact]
		public void StartShowsLobbyWithBuildAndMusic()
		{
			using TestGame game = new TestGame();
			string screen = game.Run("wait 0.1");
			Assert.Contains("ui: Lobby/MainMenu/Build \"build 005\"", screen);
			Assert.Contains("audio: Lobby Music volume 0.70", screen);
		}
	}
}
