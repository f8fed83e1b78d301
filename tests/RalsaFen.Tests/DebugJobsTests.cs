using System.IO;
using System.Linq;
using Xunit;

namespace RalsaFen.Tests
{
    public class DebugJobsTests
    {
        [Fact]
        public void TurningOnTheCrtFilterUnlocksMaximumNostalgiaThroughSteam()
        {
            // Title: Options (third); options: CRT filter (ninth).
            var game = GameProcess.WithConfig("").Run("wait 600\nEnter\nwait 60\nDown\nDown\nEnter\nwait 30\n"
                + "Down\nDown\nDown\nDown\nDown\nDown\nDown\nDown\nEnter\nwait 30\n");

            Assert.True(game.Showed("CRT filter | On"), game.Output);
            Assert.Contains("Steam: achievement unlocked: MAXIMUM_NOSTALGIA", game.Output);
        }

        [Fact]
        public void F3OpensTheDebugMenuWhoseDialogTesterStepsThroughScenesAndLeavesToTheOverworld()
        {
            // New game, playstyle, postcard; the opening cutscene is skipped by holding Escape.
            var game = GameProcess.WithConfig("\"DebugMenu\":true").Run("wait 600\nEnter\nwait 60\nEnter\nwait 60\nEnter\nwait 60\nEnter\nwait 600\n"
                + "Escape 60\nwait 200\nF3\nEnter\nwait 60\nRight\nwait 60\nEscape\nwait 100\n");

            Assert.True(game.Showed("Dialog tester", "Warp to location"), game.Output);
            Assert.True(game.Showed("Scene 001, Sequence 01", "Next scene"), game.Output);
            Assert.True(game.Showed("Scene 002, Sequence 01"), game.Output);
            Assert.Contains("Warp/Menu", game.Screens.Last());
        }

        [Fact]
        public void F3DoesNothingWhileTheDebugMenuOptionIsOff()
        {
            var game = GameProcess.WithConfig("\"DebugMenu\":false").Run("wait 600\nEnter\nwait 60\nEnter\nwait 60\nEnter\nwait 60\nEnter\nwait 600\n"
                + "Escape 60\nwait 200\nF3\nwait 30\n");

            Assert.True(game.Showed("Warp/Menu"), game.Output);
            Assert.False(game.Showed("Dialog tester"), game.Output);
        }

        [Fact]
        public void EnableCheatsShowsTheCheatOptionsAndLevelSkipTurnsOn()
        {
            // Up twice from the top of the options wraps to the level skip cheat.
            var game = GameProcess.WithConfig("").Run("wait 600\nEnter\nwait 60\nDown\nDown\nEnter\nwait 30\nUp\nUp\nEnter\nwait 30\n", "-EnableCheats");

            Assert.True(game.Showed("Anti-grav cheat", "God mode cheat", "Level skip cheat | On", "Debug menu (F2)", "Level skip on"), game.Output);
        }
    }
}
