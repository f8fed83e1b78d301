using System;
using System.IO;
using System.Linq;
using Xunit;

namespace RalsaFen.Tests
{
    public class StartTests
    {
        [Fact]
        public void BootsPastTheSplashToTheTitleMenuAndExitClosesTheGame()
        {
            // Enter passes "press any button" and opens the keyboard-preset window of the first
            // start; the second Enter takes the highlighted preset. Five single-frame Downs then go
            // from New game (Continue is greyed but selectable) to Exit, whose Enter closes the
            // window: the two lines after it are never read, so they print no screen line. The
            // speedrun helper is set up before the container, and Container.Exit frees it.
            var game = new GameProcess().Run("wait 600\nEnter\nwait 60\nEnter\nwait 30\nDown\nDown\nDown\nDown\nDown\nEnter\nwait 30\nwait 30\n");

            Assert.Equal(0, game.ExitCode);
            Assert.Contains("Loading content", game.Output);
            Assert.True(game.Showed("Choose a keyboard preset"), game.Output);
            Assert.True(game.Showed("New game", "Continue", "Options", "Credits", "Mods", "Exit"), game.Output);
            Assert.Equal(11, game.Screens.Count());
            Assert.Contains("Exiting", game.Output);
            Assert.True(game.Output.IndexOf("Initializing SpeedrunHelper", StringComparison.Ordinal) < game.Output.IndexOf("Initializing container", StringComparison.Ordinal));
            Assert.DoesNotContain("Exception", game.Output);
            Assert.True(File.Exists(Path.Combine(game.StoragePath, "deviceconfig.json")));
        }
    }
}
