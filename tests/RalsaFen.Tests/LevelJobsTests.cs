using System.Linq;
using Xunit;

namespace RalsaFen.Tests
{
    /// <summary>
    /// Jobs 5 and 6: the first level (stage.json), reached as a player does from the start:
    /// title, keyboard preset, New game, playstyle, postcard, act card, the opening scene held
    /// skipped, the overworld, and X on the first level.
    /// </summary>
    public class LevelJobsTests
    {
        /// <summary>
        /// From a first start: keyboard preset, new game, playstyle, postcard, the opening
        /// skipped with a held Escape, then Right to the level tile and X into level 1-1.
        /// </summary>
        internal const string ToFirstLevel =
            "wait 600\nEnter\nwait 60\nEnter\nwait 60\nEnter\nwait 60\nEnter\nwait 60\nX\nwait 360\nX\nwait 300\n" +
            "Escape 70\nwait 600\nRight 30\nwait 60\nX\nwait 300\n";

        /// <summary>
        /// On into stage-extra.json by the door at the far left end of the first level.
        /// </summary>
        internal const string ToExtraMap = ToFirstLevel + "Left 60\nwait 10\nUp\nwait 120\n";

        [Fact]
        public void PlaysTheFirstLevelFromCoinAndPitDeathToLanternRespawnStompAndStageClear()
        {
            // Running right from the start takes the coin, lights the lantern and falls into the pit; the respawn
            // is at the lantern, from where a jump clears the pit. An ice power-up changes Yuzu's
            // form, a jump lands on the enemy on its pedestal, and a second ice power-up, taken in
            // the same form, is paid out as 10 coins: a hit from the enemy would have cost the form
            // and the second power-up would have changed it back instead. The gate ends the level.
            var game = new GameProcess().Run(ToFirstLevel +
                "Right 130\nwait 300\nRight 42\nRight+X 20\nRight 72\nRight+X 20\nRight 150\nwait 200\nX\nwait 200\n");

            Assert.Equal(0, game.ExitCode);
            var screens = game.Screens.ToList();
            int coin = screens.IndexOf("1-1 | 1");
            int paid = screens.IndexOf("1-1 | 11");
            int clear = screens.FindIndex(s => s.Contains("Stage clear!"));
            Assert.True(coin >= 0 && paid > coin && clear > paid, game.Output);
            // The lift layer's script counts its rounds, two seconds each, up 2 tiles and down.
            Assert.Contains("lift 4 ", game.Output);
            // The stage map starts twice: on entry and on the respawn after the pit.
            Assert.Equal(2, game.Output.Split("No music for map 'stage'").Length - 1);
            Assert.Contains("11 | Escape Warp/Menu", screens.Last());
        }

        [Fact]
        public void TheDoorIntoItsOwnMapWarpsYuzuNextToTheGate()
        {
            // The door leads back into stage.json, so the map refers to itself: loading it must
            // give the map being loaded rather than load it again without end. Up at the door
            // zones Yuzu to the far side of the pit, a few steps from the gate.
            var game = new GameProcess().Run(ToFirstLevel + "Right 14\nwait 20\nUp\nwait 300\nRight 30\nwait 200\n");

            Assert.Equal(0, game.ExitCode);
            Assert.True(game.Showed("UpEnter"), game.Output);
            Assert.True(game.Showed("1-1 | 0", "Stage clear!"), game.Output);
        }

        [Fact]
        public void InLevelShopArcadeInventoryAndPauseMenuLeaveTheLevel()
        {
            // Z talks to the cat merchant next to Yuzu, then to the arcade cabinet at the left
            // edge; I opens the inventory; Escape pauses, and Exit to overworld leaves the level.
            var game = new GameProcess().Run(ToFirstLevel +
                "Z\nwait 60\nZ\nwait 30\nLeft 40\nwait 30\nZ\nwait 60\nZ\nwait 30\nI\nwait 30\nZ\nwait 30\n" +
                "Escape\nwait 30\nDown\nwait 10\nX\nwait 200\n");

            Assert.Equal(0, game.ExitCode);
            Assert.True(game.Showed("What would you like?", "25", "999"), game.Output);
            Assert.True(game.Showed("10 coins to play", "Haunted Heist"), game.Output);
            Assert.True(game.Showed("XUse CRecycle ZBack"), game.Output);
            Assert.True(game.Showed("Restart current room", "Exit to overworld", "Save and exit to title"), game.Output);
            Assert.Contains("Escape Warp/Menu", game.Screens.Last());
        }
    }
}