/*
 * Lists the user mods as rows, with the name on the left and the type on the right, lets the
 * player scroll through them, and launches the chosen one on accept. The mods list is the one
 * handed in by the caller, and scroll holds the view offset and the selection. Reset must run
 * before Accept, Move or Render, because Reset is what creates the scroll state. Levels are opened
 * through a custom level loader and minigames through a minigame mode, and each is pushed onto the
 * game's mode container.
 */
using System;
using System.Collections.Generic;
using Franca;
using Franca.Localization;
using RalsaFen.Sprites;

namespace RalsaFen.GUI {
    public class ModsRectMain : WindowRect {
        [Localizable(false, "Directions shown above mods window")]
        public static string HelpText = "[[ACCEPT]]Play [[CANCEL]]Back";

        [Localizable(false, "Shown when the game can't determine what type of mod an entry in the menu is")]
        public static string UnknownTypeText = "Unknown";

        [Localizable(false, "Shown for a mod entry in the menu which is a custom level")]
        public static string LevelTypeText = "Level";

        [Localizable(false, "Shown for a mod entry in the menu which is a player-made minigame")]
        public static string MinigameTypeText = "Minigame";

        /// <summary>
        /// This is created only by Reset; until then it is null.
        /// </summary>
        ScrollableWindowState scroll;

        /// <summary>
        /// This is the same list instance the caller owns, so entries read into it later appear
        /// here without rebuilding this rect.
        /// </summary>
        List<ModsWindow.Mod> mods;

        public ModsRectMain(int width, int height, List<ModsWindow.Mod> mods) : base(0, 0, width, height) {
            this.mods = mods;
        }

        public override void Reset() {
            scroll = new ScrollableWindowState();
        }

        public void Accept(GameInput e) {
            // Any selection outside the list, or a missing list, plays the error sound and starts
            // nothing.
            if (mods == null || scroll.Selected < 0 || scroll.Selected >= mods.Count) {
                Audio.PlaySound(AssetType.SfxWrong, 1, 1, false);
                return;
            }

            ModsWindow.Mod mod = mods[scroll.Selected];

            switch (mod.Type) {
                case ModsWindow.ModType.Level:
                    // The level file is expected at level.json inside the mod's folder. The
                    // current mode is passed to the loader as well.
                    Core.Container.PushMode(new CustomLevelLoader(Core.Container, mod.Name, Platform.CombinePaths(mod.Path, "level.json"), Core.CurrentMode), true);
                    break;
                case ModsWindow.ModType.Minigame:
                    RalsaFen.MiniGames.LuaMiniGame minigame = Game.CreateMiniGame(mod.Name, true);
                    // Only this one achievement may be earned inside a user-made minigame.
                    minigame.AllowedAchievements = new List<string>() {
                        "GAME_DEVELOPER"
                    };
                    Core.Container.PushMode(new MiniGameMode(Core.Container, minigame), true);
                    Core.Achievements.Unlock(Achievement.GetAchievement("FANTASY_CONSOLE"));
                    break;
                // A type other than level or minigame plays the error sound and returns before the
                // accept sound.
                default:
                    Audio.PlaySound(AssetType.SfxWrong, 1, 1, false);
                    return;
            }

            Menu.PlayAcceptSound();
        }

        public void Move(InputDirection dir, GameInput e) {
            // MoveCursor reports false when the cursor did not move, and in that case no sound
            // plays.
            if (!ScrollableWindow.MoveCursor(ref scroll, mods, VisibleRows, dir)) {
                return;
            }
            Menu.PlayMoveSound();
        }

        protected virtual Point RenderTextOption(SpriteBatch batch, string text, string value, int optionLeft, int optionRight, int optY) {
            // Right-aligns the value. With optionRight 200 and a value 40.5 pixels wide, the value
            // starts at Floor(159.5) = 159.
            int valueX = Calc.Floor((double) optionRight - MainFont.Measure(value).Width);

            MainFont.Draw(text, new Vector2(optionLeft, optY - 1), Core.Colors.TextColor, Core.Colors.TextStroke);
            MainFont.Draw(value, new Vector2(valueX, optY - 1), Core.Colors.TextColor, Core.Colors.TextStroke);
            return new Point(optionLeft, optY);
        }

        public override void Render(SpriteBatch batch, int x, int y, Palette pal) {
            base.Render(batch, x, y, pal);
            batch.End(); // flush

            // options setup
            int cellH = 16;

            // A window 12 tiles tall has 11 visible rows, so the list block is 176 pixels high.
            // The next line centres that block vertically in the rect.
            int optionsWindowHeight = VisibleRows * cellH;

            int contentTop = y + (Rect.Height * Core.TileSize - optionsWindowHeight) / 2;
            int contentLeft = x + 32;
            int contentRight = x + Rect.Width * Core.TileSize - 32;

            // Starts one cell above the top because each row adds cellH before drawing, which puts
            // the first row exactly at contentTop.
            int nextY = contentTop - cellH;

            for (int i = 0; i < VisibleRows; i++) {
                // Stops at the end of the list, so a short list leaves the lower rows empty.
                if (mods == null || scroll.View + i >= mods.Count) {
                    break;
                }
                // A mod with a null name is shown as "?".
                string name = scroll.View + i < mods.Count ? mods[scroll.View + i].Name ?? "?" : "";
                ModsWindow.ModType type = scroll.View + i < mods.Count ? mods[scroll.View + i].Type : ModsWindow.ModType.Level;
                string typeStr;
                switch (type) {
                    case ModsWindow.ModType.Level:
                        typeStr = LevelTypeText;
                        break;
                    case ModsWindow.ModType.Minigame:
                        typeStr = MinigameTypeText;
                        break;
                    default:
                        typeStr = UnknownTypeText;
                        break;
                }

                nextY += cellH;
                RenderTextOption(batch, name, typeStr, contentLeft, contentRight, nextY);
            }

            // draw the cursor
            int cursorX = contentLeft;
            // The cursor sits at the selected row's position within the visible rows. This matches
            // the row layout, since rows also start at contentTop.
            int cursorY = contentTop + scroll.Relative * cellH;
            Menu.DrawCursor(batch, new Vector2(cursorX - 2, cursorY), true, false);

            // draw the up / down cursor indicators
            ScrollableWindow.DrawScrollIndicators(batch, scroll, this, x, y, mods, VisibleRows);

            // draw help text
            int helpX = x - Rect.Left * Core.TileSize;
            int helpY = y - Rect.Top * Core.TileSize;

            Window.DrawHelpText(HelpText, helpX, helpY);

            batch.BeginPalette();
        }

        /// <summary>
        /// One row fewer than the rect's height in tiles, for example 11 rows for a 12-tile rect.
        /// </summary>
        public int VisibleRows => Rect.Height - 1;
    }
}
