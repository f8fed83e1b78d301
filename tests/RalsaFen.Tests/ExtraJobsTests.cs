using System.IO;
using System.Linq;
using Xunit;

namespace RalsaFen.Tests
{
    public class ExtraJobsTests
    {
        // New game, playstyle, postcard, act screen; the opening scene is skipped by holding Escape.
        const string ToOverworld = "wait 600\nEnter\nwait 60\nX\nwait 30\nX\nwait 30\nX\nwait 800\nEscape 60\nwait 200\n";

        [Fact]
        public void TheVillageCatHostsTheMemoryMicrogameWhoseCoinIsKeptBackOnTheOverworld()
        {
            // Overworld menu: Warp to village; Z talks to the cat; her two lines; X ends the game.
            var game = GameProcess.WithConfig("").Run(ToOverworld + "Escape\nwait 30\nX\nwait 200\nZ\nwait 60\n"
                + "X\nwait 30\nX\nwait 30\nX\nwait 30\nX\nwait 60\nX\nwait 100\n");

            Assert.True(game.Showed("Match two cards to win purrrizes! Choose wrong four times and the game ends."), game.Output);
            Assert.True(game.Showed("memory"), game.Output);
            Assert.Contains("Loading resources for minigame 'memory.lua'", game.Output);
            Assert.StartsWith("1 | Escape Warp/Menu", game.Screens.Last());
        }

        [Fact]
        public void TheLastBossDefeatLeadsThroughTheEpilogueToTheCreditsAndTheStinger()
        {
            // F3, "Skip to scene" (tenth); Up twice wraps to [Yuzu] KaminosDefeat; Escape held skips
            // it; the epilogue scene ends on a press; the credits roll until a press is allowed;
            // Escape held skips the stinger.
            var game = GameProcess.WithConfig("\"DebugMenu\":true").Run(ToOverworld + "F3\nwait 10\n"
                + string.Concat(Enumerable.Repeat("Down\n", 9)) + "X\nwait 30\nUp\nUp\nX\nwait 300\n"
                + "Escape 60\nwait 2400\nX\nwait 300\nwait 700\nX\nwait 600\nEscape 60\nwait 600\n");

            Assert.True(game.Showed("This is but a minor setback. Nothing can stop my glorious destiny!"), game.Output);
            Assert.Contains("A lovely evening", game.Output);
            Assert.True(game.Showed("RALSAFEN", "Made by", "The RalsaFen team"), game.Output);
            Assert.True(game.Showed("Press any button to continue"), game.Output);
            Assert.True(game.Showed("Erin, just the woman I needed in this challenging time."), game.Output);
            Assert.Contains("Creating 'ActScreen' mode with text '~Fin~'", game.Output);
            Assert.Contains("Steam: achievement unlocked: ACT2_CLEAR", game.Output);
            Assert.Contains("Warp/Menu", game.Screens.Last());
        }
    }
}
