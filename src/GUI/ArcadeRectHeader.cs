/*
 * Draws the title row above the arcade menu: the price to play, formatted from
 * ArcadeWindow.RequiredCoins and centered near the top, plus the accept/back help line. It has no
 * state or input handling of its own.
 */
using Franca;
using Franca.Localization;
using RalsaFen.Sprites;

namespace RalsaFen.GUI
{
    public class ArcadeRectHeader : WindowRect
    {
        public const int WindowWidth = 17;
        public const int WindowHeight = 2;
        #region Running text

        [Localizable(false, "Header for picking a minigame to play at the arcade")]
        public static string HeaderText = "{0} coins to play";
        #endregion
        #region Help

        [Localizable(false,
            "Directions shown above arcade minigame selection window")]
        public static string Help = "[[ACCEPT]]Play [[CANCEL]]Back";

        #endregion


        /// <summary>
        /// Always sits at tile 0,0; ArcadeRectMain is placed directly under it.
        /// </summary>
        public ArcadeRectHeader()
            : base(0, 0, WindowWidth, WindowHeight)
        {
        }

        public override void Render(SpriteBatch batch, int x, int y, Palette pal)
        {
            base.Render(batch, x, y, pal);
            batch.End();

            var textY = y + 8;
            // RequiredCoins here must match the coin check in ArcadeRectMain.Accept.
            MainFont.DrawAligned(StringCache.Format(HeaderText, StringCache.ToStringCached(ArcadeWindow.RequiredCoins)),
                new Vector2(x + Rect.Width * Core.TileSize / 2, textY),
                Core.Colors.TextColor, HAlign.Center, VAlign.Top, Core.Colors.TextStroke);

            // Rect offsets are in tiles, so subtracting them turns this rect's pixel position back
            // into the window origin, where the help line is anchored.
            var windowX = x - Rect.Left * Core.TileSize;
            var windowY = y - Rect.Top * Core.TileSize;

            Window.DrawHelpText(Help, windowX, windowY);

            batch.BeginPalette();
        }
    }
}
