using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace RalsaFen.Tests
{
    public class StoryJobsTests
    {
        // The first run of a fresh GameProcess: splash, any key, then Enter takes the keyboard preset.
        const string FirstStart = "wait 600\nEnter\nwait 60\nEnter\nwait 30\n";
        // Later runs go straight to the title menu.
        const string Start = "wait 600\nEnter\nwait 60\n";
        // New game, first playstyle, postcard OK, then the act screen until the opening scene talks.
        const string NewGame = "X\nwait 30\nX\nwait 30\nX\nwait 60\nwait 740\n";
        // Holding Escape fills the skip bar (0.8 s) and skips the scene.
        const string SkipScene = "Escape 60\nwait 120\n";

        static string Repeat(string lines, int count) => string.Concat(Enumerable.Repeat(lines, count));

        static string NewestSave(GameProcess game) =>
            new DirectoryInfo(game.StoragePath).GetFiles("save-*.sav").OrderByDescending(f => f.LastWriteTimeUtc).First().FullName;

        [Fact]
        public void NewGamePlaysTheActScreenAndOpeningSceneThenTheFirstMap()
        {
            var game = new GameProcess().Run(FirstStart + NewGame + Repeat("X\nwait 30\n", 40) + "wait 400\n");

            Assert.Equal(0, game.ExitCode);
            Assert.True(game.Showed("Select playstyle", "Out for a leisurely stroll"), game.Output);
            Assert.True(game.Showed("Design your magic postcard", "OK"), game.Output);
            Assert.True(game.Showed("Act 1 Yuzu's grand adventure"), game.Output);
            Assert.True(game.Showed("Kiddo, your mom and I heard you were given your first messenger assignment"), game.Output);
            Assert.True(game.Showed("I really need to get going. Bye!"), game.Output);
            Assert.Contains("Warp/Menu", game.Screens.Last());
            Assert.Single(Directory.GetFiles(game.StoragePath, "save-*.sav"));
        }

        [Fact]
        public void ContinueListsSavesReportsACorruptOneAndSavesOnExit()
        {
            var game = new GameProcess().Run(FirstStart + NewGame + SkipScene);
            File.WriteAllText(Path.Combine(game.StoragePath, "save-broken.sav"), "this is no save");

            // Continue, take the save, walk onto the level, then menu: Up wraps to "Save and exit to title".
            game.Run(Start + "Down\nX\nwait 30\nX\nwait 200\nRight 5\nwait 60\nEscape\nwait 30\nUp\nX\nwait 120\n");

            Assert.Equal(0, game.ExitCode);
            Assert.True(game.Output.Contains("Could not read save file"), game.Output);
            Assert.Contains("save-broken.sav", game.Output);
            Assert.True(game.Showed("W1", "XContinue game"), game.Output);
            Assert.True(game.Showed("Save and exit to title"), game.Output);
            Assert.Contains("Press any button to start", game.Screens.Last());

            // The position saved on exit is where the next Continue starts: on the level, so X enters it.
            game.Run(Start + "Down\nX\nwait 30\nX\nwait 200\nX\nwait 120\n");
            Assert.Contains("1-1", game.Screens.Last());
        }

        [Fact]
        public void OverworldWalksToALevelOpensItsMenuSwapsThePlayerAndEntersTheLevel()
        {
            var game = new GameProcess().Run(FirstStart + NewGame + SkipScene);
            string config = Path.Combine(game.StoragePath, "deviceconfig.json");
            File.WriteAllText(config, File.ReadAllText(config).Replace("\"DebugMenu\": false", "\"DebugMenu\": true"));

            // Menu and close it; F3 debug window: "Swap player character"; walk right; enter.
            game.Run(Start + "Down\nX\nwait 30\nX\nwait 200\nEscape\nwait 30\nZ\nwait 30\nF3\nwait 30\nDown\nX\nwait 100\nRight 5\nwait 60\nX\nwait 120\n");

            Assert.Equal(0, game.ExitCode);
            Assert.True(game.Showed("Warp to village", "Warp to spirit realm", "Change playstyle", "Options", "Save and exit to title"), game.Output);
            Assert.True(game.Showed("Swap player character"), game.Output);
            Assert.True(game.Showed("Go!"), game.Output);
            Assert.Contains("1-1", game.Screens.Last());
            string save = Encoding.ASCII.GetString(File.ReadAllBytes(NewestSave(game)));
            Assert.Contains("ActivePlayerS\u0004Kiri", save);
        }

        [Fact]
        public void OpeningSceneDialogueAdvancesAndOnlyAHeldEscapeSkipsIt()
        {
            var game = new GameProcess().Run(FirstStart + NewGame + "X\nwait 30\nX\nwait 60\nEscape\nwait 30\n");
            var screens = game.Screens.ToList();

            Assert.Contains("You're going on your first", screens[screens.Count - 2]);
            // One frame of Escape only starts the skip bar; the scene goes on.
            Assert.Contains("Escape to skip", screens.Last());

            game = new GameProcess().Run(FirstStart + NewGame + SkipScene);
            Assert.DoesNotContain(game.Screens, s => s.Contains("You're going on"));
            Assert.True(game.Showed("Warp/Menu", "Progress saved"), game.Output);
        }
    }
}
