using System;
using System.IO;
using System.Linq;
using Xunit;

namespace RalsaFen.Tests
{
    public class MenuJobsTests
    {
        // The first start: pass "press any button", take the default keyboard preset.
        private const string FirstStart = "wait 600\nEnter\nwait 30\nEnter\nwait 10\n";

        // Later starts go straight from "press any button" to the title menu.
        private const string LaterStart = "wait 600\nEnter\nwait 10\n";

        private const string OpenOptions = "Down\nDown\nEnter\nwait 10\n";

        [Fact]
        public void OptionsAreSavedAndReadBackAtTheNextStart()
        {
            var game = new GameProcess();
            // Language one step right (English to Japanese), volume one step left, then down to
            // the CRT filter and Reduce flashing toggles.
            game.Run(FirstStart + OpenOptions + "Right\nDown\nLeft\n" + string.Concat(Enumerable.Repeat("Down\n", 7)) + "Enter\nDown\nEnter\nwait 10\n");
            Assert.Equal(0, game.ExitCode);

            game.Run(LaterStart + OpenOptions);
            Assert.True(game.Showed("Language | 日本語", "Volume | 60%", "CRT filter | On", "Reduce flashing | On"), game.Output);
        }

        [Fact]
        public void KeysAreRebindableAndABadBindingIsRefused()
        {
            // The ASD preset, then Options > Rebind keyboard: Up takes W; Up's second slot
            // cannot take Left, Left's only key. Then Rebind gamepad lists the pad's binds.
            var game = new GameProcess().Run(
                "wait 600\nEnter\nwait 30\nDown\nEnter\nwait 10\n" + OpenOptions
                + string.Concat(Enumerable.Repeat("Down\n", 10)) + "Enter\nwait 5\nEnter\nW\nRight\nEnter\nLeft\nwait 5\nEscape\nEscape\nDown\nDown\nEnter\nwait 5\n");

            Assert.True(game.Showed("Jump | S", "Run/Carry/Attack | A"), game.Output);
            Assert.True(game.Showed("Up | W"), game.Output);
            Assert.True(game.Showed("Can't bind Left to 'Up', this would leave 'Left' without any binds."), game.Output);
            Assert.True(game.Showed("Jump | ButtonSouth"), game.Output);
            string config = File.ReadAllText(Path.Combine(game.StoragePath, "deviceconfig.json"));
            Assert.Matches("\"Up\": \\[\\s*\"KeyboardW\"", config);
        }

        [Fact]
        public void CreditsFromTheTitleRollAndReturnToTheTitle()
        {
            var game = new GameProcess().Run(FirstStart + "Down\nDown\nDown\nEnter\nwait 60\nwait 700\nEscape\nwait 90\n");

            Assert.True(game.Showed("RALSAFEN", "Made by", "The RalsaFen team"), game.Output);
            Assert.True(game.Showed("Press any button to continue"), game.Output);
            string output = game.Output;
            // The title's credits leave out the scene clips.
            Assert.DoesNotContain("Starting 'Game' mode", output);
            Assert.True(output.LastIndexOf("Starting 'TitleScreen' mode", StringComparison.Ordinal) > output.IndexOf("Starting 'Credits' mode", StringComparison.Ordinal), output);
        }
    }
}
