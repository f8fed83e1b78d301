/*
 * Draws the arcade's description strip under the minigame list, with a one-line pitch for
 * whichever game the list's cursor is on. It keeps no selection of its own. On every render it
 * reads CurrentCursor from the ArcadeRectMain it was given. When no games are unlocked,
 * CurrentCursor is null and only the window frame is drawn.
 */
using Franca;
using Franca.Localization;
using RalsaFen.Sprites;

namespace RalsaFen.GUI
{
    public class ArcadeRectFooter : WindowRect
    {
        public const int WindowWidth = 17;
        public const int WindowHeight = 3;
        #region Descriptions

        [Localizable(false, "Description for Haunted Heist minigame")]
        public static string HauntedHeistDesc = "Dodge ghosts for treasure!";

        [Localizable(false, "Description for Beetle Dash minigame")]
        public static string BeetleDashDesc = "Dig to get all the apples!";

        [Localizable(false, "Description for Barkanoid")]
        public static string BarkanoidDesc = "Break all the blocks!";

        [Localizable(false, "Description for Tengu Thump minigame")]
        public static string TenguThumpDesc = "Thump as many tengu as you can!";

        [Localizable(false, "Description for Magma Marathon minigame")]
        public static string MagmaMarathonDesc = "Race your kappa to the finish!";

        [Localizable(false, "Description for Kappa Quest minigame")]
        public static string KappaQuestDesc = "Swim and leap to get cucumbers!";

        #endregion

        private ArcadeRectMain main;


        /// <summary>
        /// The footer takes the main rect's left edge and bottom as they are at construction, so
        /// later changes to the main rect's height do not move it.
        /// </summary>
        public ArcadeRectFooter(ArcadeRectMain main)
            : base(main.Rect.Left, main.Rect.Bottom, WindowWidth, WindowHeight)
        {
            this.main = main;
        }

        public override void Render(SpriteBatch batch, int x, int y, Palette pal)
        {
            base.Render(batch, x, y, pal);
            // The frame is drawn in the palette batch, which is ended here so the font can draw
            // the text, then reopened with BeginPalette before the method returns.
            batch.End();

            if (main.CurrentCursor is { } cursor)
            {
                // Any cursor value not listed, HauntedHeist included, falls through to the Haunted
                // Heist description.
                var text = cursor switch
                {
                    ArcadeRectMain.CursorPos.BeetleDash => BeetleDashDesc,
                    ArcadeRectMain.CursorPos.Barkanoid => BarkanoidDesc,
                    ArcadeRectMain.CursorPos.TenguThump => TenguThumpDesc,
                    ArcadeRectMain.CursorPos.MagmaMarathon => MagmaMarathonDesc,
                    ArcadeRectMain.CursorPos.KappaQuest => KappaQuestDesc,
                    _ => HauntedHeistDesc,
                };

                // The text is wrapped and centered inside the window's pixel area, shrunk by 16
                // and 8 pixels.
                MainFont.DrawInto(text,
                    new Rectangle(x, y, Rect.Width * Core.TileSize, Rect.Height * Core.TileSize).Deflate(16, 8),
                    Core.Colors.TextColor, HAlign.Center, VAlign.Center, true, true,
                    Core.Colors.TextStroke);
            }

            batch.BeginPalette();
        }
    }
}
