using System.Linq;
using Xunit;

namespace RalsaFen.Tests
{
    /// <summary>
    /// Job 5, the rest: stage-extra.json, reached from the first level (stage.json) by the door
    /// at its far left end. The way there is the one LevelJobsTests takes to the first level.
    /// </summary>
    public class LevelExtraJobsTests
    {
        [Fact]
        public void ACutsceneTriggerPlaysItsSceneThenYuzuRidesTheBootGetsOutWithCAndAZoneWarpsHer()
        {
            // The trigger plays Yuzu's first message; she walks into the boot (the exit prompt
            // shows), C puts her out (it goes), she walks back in and rides into the zone, which
            // drops her onto a coin that hangs in the air where no walk reaches it.
            var game = new GameProcess().Run(LevelJobsTests.ToExtraMap +
                "Right 60\nwait 300\nX\nwait 60\nX\nwait 60\nX\nwait 60\nX\nwait 60\nX\nwait 60\nX\nwait 60\n" +
                "Right 30\nwait 10\nRight 10\nC\nwait 30\nRight 60\nwait 120\n");

            Assert.Equal(0, game.ExitCode);
            var screens = game.Screens.ToList();
            int scene = screens.FindIndex(s => s.Contains("The human world is really different"));
            int riding = screens.FindIndex(scene + 1, s => s.Contains("Exit C"));
            int off = screens.FindIndex(riding + 1, s => s == "1-1 | 0");
            int coin = screens.IndexOf("1-1 | 1");
            Assert.True(scene >= 0 && riding > scene && off > riding && coin > off, game.Output);
            // The map starts on the door and again on the zone.
            Assert.Equal(2, game.Output.Split("No music for map 'stage-extra'").Length - 1);
        }

        [Fact]
        public void TheBossKillsYuzuAndTheMapRestartsFromItsStart()
        {
            // The door at the left end of the extra map leads to Benkei's arena. Standing there,
            // Benkei's attack kills Yuzu; the map starts over from its start, where the
            // cutscene trigger plays again.
            var game = new GameProcess().Run(LevelJobsTests.ToExtraMap + "Left 20\nwait 10\nUp\nwait 120\nRight 30\nwait 600\nRight 60\nwait 300\n");

            Assert.Equal(0, game.ExitCode);
            Assert.Equal(3, game.Output.Split("No music for map 'stage-extra'").Length - 1);
            Assert.True(game.Showed("The human world is really different"), game.Output);
        }
    }
}