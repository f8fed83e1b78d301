/*
 * Shows one fixed message box about the bonus world, with help text above it, and closes on accept
 * by calling the close callback it was given. Movement and the special input are accepted but do
 * nothing.
 */
using Franca;
using Franca.Localization;
using RalsaFen.Sprites;

namespace RalsaFen.GUI {
    public class BonusRealmMsgRectMain : WindowRect {
        public const int WindowWidth = 22;
        public const int WindowHeight = 6;

        [Localizable(false, "Message after the game saying the game is over but there are still bonus levels to play")]
        public static string BonusRealmMsgText = "The story may be over, but a new world has appeared. Enter the portal to the bonus world for the final test of your skill.";

        [Localizable(false, "Directions shown above bonus world message window")]
        public static string Help = "[[ACCEPT]]/[[CANCEL]]Close";

        public GuiCloseDelegate Close;

        public BonusRealmMsgRectMain(GuiCloseDelegate close) : base(0, 0, WindowWidth, WindowHeight) {
            Close = close;
        }

        public override void Reset() {
        }

        /// <summary>
        /// Accepting closes the message. With no callback set, it does nothing.
        /// </summary>
        public void Accept(GameInput e) {
            if (Close != null) {
                Close(e);
            }
        }

        public void Move(InputDirection dir, GameInput e) {

        }

        public void Special(GameInput e) {

        }

        /// <summary>
        /// The batch must be reopened with BeginPalette before returning, since it is ended after
        /// the frame is drawn so the text can be drawn on its own.
        /// </summary>
        public override void Render(SpriteBatch batch, int x, int y, Palette pal) {
            base.Render(batch, x, y, pal);
            batch.End(); // flush

            // process binds
            string processed = StringMacros.ProcessBinds(BonusRealmMsgText);

            // calculate content rectangle
            Rectangle rect = new Rectangle(x, y, Rect.Width * Core.TileSize, Rect.Height * Core.TileSize).Deflate(Core.TileSize);

            // draw message text
            MainFont.DrawInto(processed, rect, Core.Colors.TextColor, HAlign.Left, VAlign.Center, true, true, Core.Colors.TextStroke);

            // draw help text
            int helpX = x - Rect.Left * Core.TileSize;
            // Subtracting this rect's own tile offset from the drawing position gives the origin
            // of the enclosing window, which is where help text is anchored. With the rect at tile
            // (0, 0), as constructed, the two are equal.
            int helpY = y - Rect.Top * Core.TileSize;

            Window.DrawHelpText(Help, helpX, helpY);

            batch.BeginPalette();
        }
    }
}
