/*
 * Each test first writes mods into the storage folder of a new GameProcess and then plays a
 * keyboard script through the title menu's Mods window, checking what its screens show. The first
 * test places a working level, a level folder with no level file, a level with cut-off JSON, and a
 * Lua minigame with a text resource. The second test uses a minigame whose init fails.
 */
using System.IO;
using Xunit;

namespace RalsaFen.Tests
{
    public class ModJobsTests
    {
        // A one-screen level: one tile layer over the game's own tileset, and Yuzu as the player.
        private const string Level = "{\"version\":1.2,\"width\":64,\"height\":17,\"tilesets\":[{\"firstgid\":1,\"source\":\"tiles.json\"}],\"layers\":[{\"type\":\"tilelayer\",\"visible\":true,\"x\":0,\"y\":0,\"width\":64,\"height\":17,\"properties\":{\"blocks\":true},\"encoding\":\"base64\",\"compression\":\"zlib\",\"data\":\"eNrtwwENAAAMAiDtX9oeP2wkAAAAwHV9fjGAAEE=\"},{\"type\":\"objectgroup\",\"visible\":true,\"objects\":[{\"id\":1,\"type\":\"yuzu\",\"x\":8,\"y\":256,\"width\":0,\"height\":0,\"rotation\":0,\"properties\":{\"player\":true}}]}]}";

        // A minigame that goes through the Pelteno API: its own and a built-in resource, a sprite,
        // a surface, input, text and sound, and exit.
        private const string Script =
            "function loadresources() loadbuiltin(\"coin.ogg\", \"sound\") loadresource(\"note.txt\", \"text\") end\n" +
            "function init() coin = sprite(\"Coin\") surf = createsurf(8, 8) setpixel(surf, 2, 3, 5) hits = 0 end\n" +
            "function update() if input(32) and not lastinput(32) then hits = hits + 1 end end\n" +
            "function render() cls() drawsprite(coin, 16, 16) drawtext(gettext(\"note.txt\") .. \" \" .. hits .. \" px \" .. getpixel(surf, 2, 3), 8, 8) end\n" +
            "function accept() playsfx(\"coin.ogg\") exit(hits, hits * 10) end\n";

        [Fact]
        public void ModsWindowListsLevelsAndMinigamesReportsABrokenOneAndPlaysTheOthers()
        {
            var game = new GameProcess();
            // Levels and minigames are read from the levels and scripts folders under StoragePath,
            // one subfolder for each entry, and the entry shows under its folder name.
            string levels = Path.Combine(game.StoragePath, "levels");
            string scripts = Path.Combine(game.StoragePath, "scripts", "d-game");
            Directory.CreateDirectory(Path.Combine(levels, "a-level"));
            // This folder gets no level file, which causes the "Could not locate" report.
            Directory.CreateDirectory(Path.Combine(levels, "b-broken"));
            Directory.CreateDirectory(Path.Combine(levels, "c-malformed"));
            Directory.CreateDirectory(scripts);
            File.WriteAllText(Path.Combine(levels, "a-level", "level.json"), Level);
            // The JSON stops after a key, which causes "Unexpected end of file in json".
            File.WriteAllText(Path.Combine(levels, "c-malformed", "level.json"), "{\"version\":1.2,\"width\":");
            File.WriteAllText(Path.Combine(scripts, "script.lua"), Script);
            // The minigame's drawn line begins with this text, so "hits 2 px 5" means two presses,
            // each counted once by update's check against lastinput, and the pixel value 5 set at
            // 2, 3.
            File.WriteAllText(Path.Combine(scripts, "note.txt"), "hits");

            // Preset window (Z takes the default), title menu up to Mods; the two broken levels,
            // back from each, the minigame (Z twice, X exits), then the level.
            game.Run("wait 600\nEnter\nwait 60\nZ\nwait 30\nUp\nUp\nX\nwait 30\nDown\nX\nwait 30\nZ\nwait 30\n" +
                "Down\nX\nwait 30\nZ\nwait 30\nDown\nX\nwait 30\nZ\nZ\nX\nwait 30\nUp\nUp\nUp\nX\nwait 60\n");

            Assert.Equal(0, game.ExitCode);
            Assert.True(game.Showed("a-level", "Level", "b-broken", "c-malformed", "d-game", "Minigame"), game.Output);
            Assert.True(game.Showed("Could not locate 'level.json' or 'level.tmj' file for custom user level 'b-broken'"), game.Output);
            Assert.True(game.Showed("Unexpected end of file in json", "Press Z to exit"), game.Output);
            Assert.True(game.Showed("hits 2 px 5"), game.Output);
            // The achievement and the mode start show that the working level was actually entered.
            Assert.Contains("achievement unlocked: CUSTOM_LEVEL", game.Output);
            Assert.Contains("Starting 'Game' mode", game.Output);
        }

        [Fact]
        public void AMinigameWhoseScriptFailsShowsTheLuaErrorAndCancelLeavesIt()
        {
            var game = new GameProcess();
            string script = Path.Combine(game.StoragePath, "scripts", "bad");
            Directory.CreateDirectory(script);
            File.WriteAllText(Path.Combine(script, "script.lua"), "function init() sprite(\"Nope\") end");

            // The key presses take the default preset, move up twice to Mods, start the only
            // entry, and press Z on the error.
            game.Run("wait 600\nEnter\nwait 60\nZ\nwait 30\nUp\nUp\nX\nwait 30\nX\nwait 30\nZ\nwait 30\n");

            // An unknown name passed to sprite is reported as coming from makesprite.
            Assert.True(game.Showed("no such sprite 'Nope' found in call to makesprite", "Press Z to exit"), game.Output);
            Assert.Contains("in global 'init'", game.Output);
            // The full name is used because the file has no using for System.Linq; after the
            // cancel, the last screen is the Mods list again.
            Assert.EndsWith("bad | Minigame | XPlay ZBack | Press Escape+I to exit minigames", System.Linq.Enumerable.Last(game.Screens));
        }
    }
}
