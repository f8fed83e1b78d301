/*
 * Draws a short strip under the mods list that tells the player which bound input quits a
 * user-made minigame, with input names substituted into the text.
 */
using Franca;
using Franca.Localization;
using RalsaFen.Sprites;

namespace RalsaFen.GUI {
    public class ModsRectFooter : WindowRect {
        public const int WindowWidth = 28;
        public const int WindowHeight = 3;

        [Localizable(false, "Instructions for how to quit user-created minigames shown at bottom of mods menu")]
        public static string ExitHelp = "Press [[QUITMINIGAME]] to exit minigames";

        /// <summary>
        /// The position is taken from the main rect once, at construction, so the footer sits
        /// directly below the main rect's bottom edge.
        /// </summary>
        public ModsRectFooter(ModsRectMain main) : base(main.Rect.Left, main.Rect.Bottom, WindowWidth, WindowHeight) {

        }

        public override void Render(SpriteBatch batch, int x, int y, Palette pal) {
            base.Render(batch, x, y, pal);
            batch.End(); // flush

            // The text area is the footer's pixel size shrunk by a tile on the sides and by half a
            // tile at the top and bottom, with the text centred both ways.
            MainFont.DrawInto(StringMacros.ProcessBinds(ExitHelp), new Rectangle(x, y, Rect.Width * Core.TileSize, Rect.Height * Core.TileSize).Deflate(Core.TileSize, Core.TileSize / 2), Core.Colors.TextColor, HAlign.Center, VAlign.Center, true, true, Core.Colors.TextStroke);

            batch.BeginPalette();
        }
    }
}
