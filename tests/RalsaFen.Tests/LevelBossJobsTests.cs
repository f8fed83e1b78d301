using System.Linq;
using Xunit;

namespace RalsaFen.Tests
{
    /// <summary>
    /// Job 5, the open items: a hit that costs a power-up form, Benkei beaten, and tickets and
    /// score from an arcade game. The way in is the one LevelJobsTests takes to the first level.
    /// </summary>
    public class LevelBossJobsTests
    {
        [Fact]
        public void APangoHitCostsTheIceFormSoTheNextIcePowerUpChangesItBack()
        {
            // The zone drops Yuzu on the coin; an ice power-up changes her form, and running on,
            // a pango walks into her. Back at the two ice power-ups behind the coin, the first
            // changes her form again and only the second, taken in the same form, pays 10 coins
            // (had the hit left the form, both would pay: 21).
            var game = new GameProcess().Run(LevelJobsTests.ToExtraMap +
                "Right 60\nwait 60\nEscape 70\nwait 60\nRight 30\nwait 10\nRight 10\nC\nwait 30\nRight 60\nwait 120\n" +
                "Right 200\nLeft 280\nwait 10\n");

            Assert.Equal(0, game.ExitCode);
            Assert.True(game.Showed("1-1 | 11"), game.Output);
            Assert.False(game.Showed("1-1 | 21"), game.Output);
        }

        [Fact]
        public void FiveStompsBeatBenkeiAndTheArenaSendsYuzuToTheOverworld()
        {
            // The door at the extra map's start leads to Benkei's arena, where an ice power-up
            // waits at the entry. He is hit only while he attacks or winds up a stab, not while
            // hurt; each stomp is a jump onto him from a few tiles away. The fifth ends the arena:
            // it has no reward chest, so the game says so and goes to the overworld.
            var game = new GameProcess().Run(LevelJobsTests.ToExtraMap + "Right 18\nwait 20\nUp\nwait 120\n" +
                "wait 105\nX 15\nRight 60\nwait 276\nLeft+X 30\nwait 20\nRight+X 40\nRight 40\n" +
                "wait 230\nLeft+Z+X 30\nwait 20\nRight+X 40\nRight 40\nwait 246\nLeft+Z+X 30\nwait 20\n" +
                "Right+X 40\nRight 40\nwait 230\nLeft+Z+X 30\nwait 300\n");

            Assert.Equal(0, game.ExitCode);
            string output = game.Output;
            int beaten = output.IndexOf("Missing arena chest in map 'stage-boss'");
            Assert.True(beaten > output.IndexOf("No music for map 'stage-boss'"), output);
            Assert.Contains("No music for map 'ow-intro'", output.Substring(beaten));
            Assert.Contains("Escape Warp/Menu", game.Screens.Last());
        }

        [Fact]
        public void AnArcadeGamePaysTicketsAndScoreThatTheArcadeHudShows()
        {
            // A door past the first level's coin leads to the arcade: ten coins on the way pay
            // for Haunted Heist at its cabinet. Yuzu takes the treasure three steps right of the
            // door and, going round the wall by the middle row once its ghost has passed, the one
            // at the top row's far end, and walks back out of the door: 2 x 100 points and 200
            // for the escape make a score of 400 and 4 tickets, which the HUD counts.
            var game = new GameProcess().Run(LevelJobsTests.ToFirstLevel +
                "Right 50\nwait 20\nUp\nwait 120\nRight 130\nwait 20\nZ\nwait 60\nX\nwait 60\n" +
                "Right\nRight\nRight\nRight\nRight\nRight\nDown\nwait 40\nDown\nRight\nRight\nUp\nUp\nRight\n" +
                "Left\nDown\nDown\nLeft\nLeft\nUp\nUp\nLeft\nLeft\nLeft\nLeft\nLeft\nLeft\nwait 5\nwait 200\n");

            Assert.Equal(0, game.ExitCode);
            var screens = game.Screens.ToList();
            int paid = screens.FindIndex(s => s.Contains("Haunted Heist") && s.Contains("1-1 | 11 | 0"));
            int played = screens.FindIndex(s => s.Contains("Treasure 2/4  Score 200"));
            int counting = screens.FindIndex(s => s.StartsWith("ZInteract | 1-1 | 1 | 0 | "));
            Assert.True(paid >= 0 && played > paid && counting > played, game.Output);
            Assert.Equal("ZInteract | 1-1 | 1 | 4", screens.Last());
        }
    }
}
