using System.IO;
using Xunit;

namespace RalsaFen.Tests
{
    public class StartTests
    {
        [Fact]
        public void BootsPastTheSplashToTheTitleMenuAndExitClosesTheGame()
        {
            // The first start asks for a keyboard preset; Enter takes the highlighted one.
            var game = new GameProcess().Run("wait 600\nEnter\nwait 60\nDown\nDown\nDown\nDown\nDown\nEnter\nwait 30\n");

            Assert.Equal(0, game.ExitCode);
            Assert.Contains("Loading content", game.Output);
            Assert.True(game.Showed("New game", "Continue", "Options", "Credits", "Mods", "Exit"), game.Output);
            Assert.Contains("Exiting", game.Output);
            Assert.True(File.Exists(Path.Combine(game.StoragePath, "deviceconfig.json")));
        }
    }
}
