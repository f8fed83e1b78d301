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
        public void TheVillageCatHostsTheMemoryMicrogameWhereAFullClearPaysACoinPerPairAndItsAchievement()
        {
            // Overworld menu: Warp to village; Z talks to the cat; her two lines. This save's board
            // is B F F E C E D D A B A C; Right steps the cursor, X turns a card: the six pairs,
            // then X leaves.
            string picks = "";
            int at = 1;
            foreach (int card in new[] { 2, 3, 4, 6, 7, 8, 9, 11, 10, 1, 5, 12 })
            {
                picks += string.Concat(Enumerable.Repeat("Right\n", (card - at + 12) % 12)) + "X\n";
                at = card;
            }
            var game = GameProcess.WithConfig("").Run(ToOverworld + "Escape\nwait 30\nX\nwait 200\nZ\nwait 60\n"
                + "X\nwait 30\nX\nwait 30\nX\nwait 30\nX\nwait 60\n" + picks + "wait 30\nX\nwait 100\n");

            Assert.True(game.Showed("Match two cards to win purrrizes! Choose wrong four times and the game ends."), game.Output);
            Assert.True(game.Showed("Coins 6   Wrong 0/4", "Full clear!"), game.Output);
            Assert.Contains("Steam: achievement unlocked: MEMORY_FULL_CLEAR", game.Output);
            Assert.StartsWith("6 | Escape Warp/Menu", game.Screens.Last());
        }

        [Theory]
        [InlineData(false, 5)]
        [InlineData(true, 6)]
        public void TheLastBossDefeatLeadsThroughTheEpilogueToTheCreditsWithTheirScenesAndTheStinger(bool deliveredKyosLetter, int vignettes)
        {
            // F3; with the letter, "Set/unset flags" (eleventh) sets "Delivered Kyo's letter"
            // (seventh) and Z and Up go back to "Skip to scene" (tenth). Up twice wraps to [Yuzu]
            // KaminosDefeat; X closes Kamino's line, he walks off, the emotes play, then X passes
            // each of the six lines; the epilogue scene ends on a press; the credits roll until a
            // press is allowed; Escape held skips the stinger.
            string toScenes = deliveredKyosLetter
                ? string.Concat(Enumerable.Repeat("Down\n", 10)) + "X\nwait 30\n" + string.Concat(Enumerable.Repeat("Down\n", 6)) + "X\nwait 10\nZ\nwait 10\nUp\n"
                : string.Concat(Enumerable.Repeat("Down\n", 9));
            var game = GameProcess.WithConfig("\"DebugMenu\":true").Run(ToOverworld + "F3\nwait 10\n" + toScenes
                + "X\nwait 30\nUp\nUp\nX\nwait 300\nX\nwait 900\n" + string.Concat(Enumerable.Repeat("X\nwait 200\n", 6))
                + "wait 2400\nX\n" + string.Concat(Enumerable.Repeat("wait 50\n", 20)) + "X\nwait 600\nEscape 60\nwait 600\n");

            Assert.True(game.Showed("This is but a minor setback. Nothing can stop my glorious destiny!"), game.Output);
            Assert.True(game.Showed("Ramen!"), game.Output);
            Assert.Contains("A lovely evening", game.Output);
            Assert.True(game.Showed("RALSAFEN", "Made by", "The RalsaFen team"), game.Output);
            Assert.True(game.Showed("Thanks for playing", "Press any button to continue"), game.Output);
            Assert.DoesNotContain("scene clip", game.Output);
            // Each vignette's game starts once as its line comes on screen; all are made before
            // the credits start, and the stinger's game after them.
            int credits = game.Output.IndexOf("Starting 'Credits' mode");
            string rolling = game.Output.Substring(credits, game.Output.IndexOf("Creating 'Game' mode", credits) - credits);
            Assert.Equal(vignettes, rolling.Split("Starting 'Game' mode").Length - 1);
            Assert.True(game.Showed("Erin, just the woman I needed in this challenging time."), game.Output);
            Assert.Contains("Creating 'ActScreen' mode with text '~Fin~'", game.Output);
            Assert.Contains("Steam: achievement unlocked: ACT2_CLEAR", game.Output);
            Assert.Contains("Warp/Menu", game.Screens.Last());
        }

        [Fact]
        public void TheSecondVillageCatSpinsTheWheelWhoseItemIsInTheInventoryBackOnTheOverworld()
        {
            // Right past the memory cat to the wheel cat; Z; her two lines; X spins the wheel, and
            // once it stops on a random item X takes it.
            var game = GameProcess.WithConfig("").Run(ToOverworld + "Escape\nwait 30\nX\nwait 200\nRight 50\nwait 30\nZ\nwait 60\n"
                + "X\nwait 30\nX\nwait 30\nX\nwait 30\nX\nwait 60\nX\nwait 200\nX\nwait 100\n");

            Assert.True(game.Showed("Spin the wheel and win great purrrizes!"), game.Output);
            Assert.True(game.Showed("You won "), game.Output);
            Assert.Contains("Loading resources for minigame 'wheelfortune.lua'", game.Output);
            Assert.StartsWith("0 | I Items | Escape Warp/Menu", game.Screens.Last());
        }

        [Fact]
        public void TheVillageDoorLeadsToTheDoorGameWhereStayingWinsThePrizeFromTheChest()
        {
            // Up at the village door; Z to the cat; Up at door 1, her line reveals another door;
            // Up again stays with door 1 (the prize for this save); a jump under the chest pops it
            // into the inventory and the arena ends on the overworld.
            var game = GameProcess.WithConfig("").Run(ToOverworld + "Escape\nwait 30\nX\nwait 200\nRight 96\nwait 20\nUp\nwait 200\n"
                + "Z\nwait 60\nX\nwait 30\nX\nwait 30\nX\nwait 30\nX\nwait 60\nRight 50\nwait 20\nUp\nwait 60\nX\nwait 30\nX\nwait 60\n"
                + "Up\nwait 120\nRight 80\nwait 10\nX 15\nwait 500\n");

            Assert.True(game.Showed("Behind one door is a useful item. Behind the others, a single coin. Which door would you like to open?"), game.Output);
            Assert.True(game.Showed("Allow me to reveal the prize behind one of the others, and you can switch or not, as you please!"), game.Output);
            Assert.Contains("Steam: achievement unlocked: MONTY_HALL", game.Output);
            Assert.StartsWith("0 | I Items | Escape Warp/Menu", game.Screens.Last());
        }
    }
}
