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
        public void F3OpensTheDebugMenuOnlyOnceItsOptionIsOnAndTheDialogTesterStepsThroughScenes()
        {
            // New game, playstyle, postcard; the opening cutscene is skipped by holding Escape. F3
            // with the option off; overworld menu, Options, Up wraps to "Debug menu (F2)", X turns
            // it on; back twice, then F3.
            var game = GameProcess.WithConfig("\"DebugMenu\":false").Run("wait 600\nEnter\nwait 60\nEnter\nwait 60\nEnter\nwait 60\nEnter\nwait 600\n"
                + "Escape 60\nwait 200\nF3\nwait 30\nEscape\nwait 30\nDown\nDown\nDown\nX\nwait 30\nUp\nX\nwait 30\nZ\nwait 30\nZ\nwait 30\n"
                + "F3\nEnter\nwait 60\nRight\nwait 60\nEscape\nwait 100\n", "-EnableCheats");

            var screens = game.Screens.ToList();
            Assert.True(screens.FindIndex(s => s.Contains("Debug menu (F2) | On")) < screens.FindIndex(s => s.Contains("Dialog tester")), game.Output);
            Assert.True(game.Showed("Dialog tester", "Warp to location"), game.Output);
            Assert.True(game.Showed("Scene 001, Sequence 01", "Next scene"), game.Output);
            Assert.True(game.Showed("Scene 002, Sequence 01"), game.Output);
            Assert.Contains("Warp/Menu", game.Screens.Last());
        }

        [Fact]
        public void EnableCheatsShowsTheCheatOptionsAndLevelSkipTurnsOn()
        {
            // Up twice from the top of the options wraps to the level skip cheat.
            var game = GameProcess.WithConfig("").Run("wait 600\nEnter\nwait 60\nDown\nDown\nEnter\nwait 30\nUp\nUp\nEnter\nwait 30\n", "-EnableCheats");

            Assert.True(game.Showed("Anti-grav cheat", "God mode cheat", "Level skip cheat | On", "Debug menu (F2)", "Level skip on"), game.Output);
        }

        [Fact]
        public void TheCheatSequenceHeldOnSpecialTogglesCheatsOnTheTitleAndAWrongStepDoesNot()
        {
            const string Sequence = "hold C\nUp\nUp\nDown\nDown\nLeft\nRight\nLeft\nRight\nUp\nDown\nUp\nDown\nrelease C\n";
            const string Wrong = "hold C\nUp\nUp\nDown\nDown\nLeft\nRight\nLeft\nRight\nUp\nDown\nDown\nUp\nrelease C\n";
            // Options, Up twice wraps to its last rows, Z back to the title.
            const string Options = "Enter\nwait 30\nUp\nUp\nwait 30\nZ\nwait 30\n";
            var game = GameProcess.WithConfig("").Run("wait 600\nEnter\nwait 60\nDown\nDown\n" + Sequence + Options + Wrong + Options + Sequence + Options);

            var cheatRows = game.Screens.Where(s => s.Contains("Alt+enter fullscreens")).Select(s => s.Contains("Anti-grav cheat")).ToList();
            var runs = cheatRows.Where((shown, i) => i == 0 || shown != cheatRows[i - 1]);
            Assert.Equal(new[] { true, false }, runs);
        }
    }
}
