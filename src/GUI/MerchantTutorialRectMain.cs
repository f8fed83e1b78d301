/*
 * Shows a popup explaining where the cat merchant's shop is found. The message is drawn wrapped
 * inside the window, and only Accept closes it. Move and Special are ignored, and Reset has
 * nothing to clear.
 */
using Franca;
using Franca.Localization;
using RalsaFen.Sprites;
using System.Linq;

namespace RalsaFen.GUI
{
    public class MerchantTutorialRectMain : WindowRect
    {
        public const int WindowWidth = 22;
        public const int WindowHeight = 6;
        #region Shop tutorial text

        [Localizable(false, "Tutorial for how to access the shop")]
        public static string ShopTutorialText = "You have unlocked the cat merchant's shop. The cat merchant can be found in the village, accessible from the warp menu ([[OWMENU]]) or the spirit realm.";
        #endregion
        #region Help

        [Localizable(false, "Directions shown above cat merchant shop tutorial window")]
        public static string Help = "[[ACCEPT]]/[[CANCEL]]Close";

        #endregion

        public GuiCloseDelegate Close;


        public MerchantTutorialRectMain(GuiCloseDelegate close)
            : base(0, 0, WindowWidth, WindowHeight)
        {
            this.Close = close;
        }

        public override void Reset()
        {
        }

        public void Accept(GameInput e)
        {
            Close?.Invoke(e);
        }

        public void Move(InputDirection dir, GameInput e)
        {
        }

        public void Special(GameInput e)
        {
        }

        public override void Render(SpriteBatch batch, int x, int y, Palette pal)
        {
            base.Render(batch, x, y, pal);
            batch.End();

            // The text contains an [[OWMENU]] token, so it goes through StringMacros.ProcessBinds,
            // which runs again on every render.
            var message = StringMacros.ProcessBinds(ShopTutorialText);

            // The text area is the window minus one tile on each side.
            var textBounds = new Rectangle(
                x, y, Rect.Width * Core.TileSize, Rect.Height * Core.TileSize
            ).Deflate(Core.TileSize);

            MainFont.DrawInto(
                message, textBounds,
                Core.Colors.TextColor, HAlign.Left, VAlign.Center,
                true, true, Core.Colors.TextStroke
            );

            // Rect offsets are in tiles; subtracting them gives the window origin for the help
            // line.
            var windowX = x - Rect.Left * Core.TileSize;
            var windowY = y - Rect.Top * Core.TileSize;

            Window.DrawHelpText(Help, windowX, windowY);

            batch.BeginPalette();
        }
    }
}
