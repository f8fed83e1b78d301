/*
 * Draws the description box under the difficulty menu, showing the text for
 * DifficultyRectMain.CurrentCursor, which is read on every render, wrapped and centered. Any
 * cursor value other than Hard or Narrative, including Easy, shows the easy description.
 */
using Franca;
using RalsaFen.Sprites;
using System.Linq;

namespace RalsaFen.GUI
{
    public class DifficultyRectFooter : WindowRect
    {
        public const int WindowWidth = 25;
        public const int WindowHeight = 4;
        #region Descriptions

        [Franca.Localization.LocalizableAttribute(false, "Description for narrative mode difficulty")]
        public static string NarrativeDesc = "You revive in place when you die and can use power ups during levels";
        [Franca.Localization.LocalizableAttribute(false, "Description for easy difficulty")]
        public static string EasyDesc = "You can use power ups from your inventory during levels";
        [Franca.Localization.LocalizableAttribute(false, "Description for hard difficulty")]
        public static string HardDesc = "You can only use power ups from your inventory on the overworld";

        #endregion

        private DifficultyRectMain main;


        /// <summary>
        /// Placed at the main rect's left edge and bottom as they are at construction.
        /// </summary>
        public DifficultyRectFooter(DifficultyRectMain main)
            : base(main.Rect.Left, main.Rect.Bottom, WindowWidth, WindowHeight)
        {
            this.main = main;
        }

        public override void Render(SpriteBatch batch, int x, int y, Palette pal)
        {
            // The frame is drawn in the palette batch, which is ended for the text and reopened
            // before returning.
            base.Render(batch, x, y, pal);
            batch.End();

            var curCursor = main.CurrentCursor;

            var text = curCursor switch
            {
                DifficultyRectMain.CursorPos.Hard => HardDesc,
                DifficultyRectMain.CursorPos.Narrative => NarrativeDesc,
                _ => EasyDesc,
            };

            // The text area is the window shrunk by 16 and 8 pixels.
            MainFont.DrawInto(text,
                new Rectangle(x, y, Rect.Width * Core.TileSize, Rect.Height * Core.TileSize).Deflate(16, 8),
                Core.Colors.TextColor, HAlign.Center, VAlign.Center, true, true,
                Core.Colors.TextStroke);

            batch.BeginPalette();
        }
    }
}
