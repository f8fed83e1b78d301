/*
 * Shows the error popup for a rejected rebind or unbind, built from up to three strings given
 * through SetProps. If either the key or the bind name is missing, it shows the unbind message
 * naming only the crucial bind. Otherwise the rebind message fills in all three. Every input it
 * handles (accept, move or special) invokes the close delegate.
 */
using Franca;
using Franca.Localization;
using RalsaFen.Sprites;

namespace RalsaFen.GUI
{
    public class BadBindRectMain : WindowRect
    {
        public const int WindowWidth = 22;
        public const int WindowHeight = 6;
        #region Message text

        [Localizable(false,
                "Error message that tells player they can't rebind a keyboard key or gamepad button")]
        public static string RebindErrorText =
            "Can't bind {0} to '{1}', this would leave '{2}' without any binds. Rebind '{2}' first.";

        [Localizable(false,
                "Error message that tells player they can't unbind a keyboard key or gamepad button")]
        public static string UnbindErrorText =
            "Can't unbind '{0}' as this would leave it without any binds.";

        #endregion
        #region Help

        [Localizable(false,
            "Directions shown above popup saying a key or button cannot be unbound")]
        public static string HelpText = "[[ACCEPT]]/[[CANCEL]]/[[MENU3]]Close";

        #endregion

        public GuiCloseDelegate Close;

        /// <summary>
        /// Null until SetProps runs; Render reads them on every frame.
        /// </summary>
        private string? badKey = default,
            badBind = default,
            crucialBind = default;

        public BadBindRectMain(GuiCloseDelegate close)
            : base(0, 0, WindowWidth, WindowHeight)
        {
            Close = close;
        }
        /// <summary>
        /// Overwrites all three values, so passing nulls for the first two switches the popup to
        /// the unbind message.
        /// </summary>
        public void SetProps(string? badKey, string? badBind, string? crucialBind)
        {
            this.badKey = badKey;
            this.badBind = badBind;
            this.crucialBind = crucialBind;
        }

        public override void Reset()
        {
        }

        public void Accept(GameInput e)
        {
            Close?.Invoke(e);
        }

        /// <summary>
        /// Any direction closes the popup.
        /// </summary>
        public void Move(InputDirection dir, GameInput e)
        {
            Close?.Invoke(e);
        }

        public void Special(GameInput e)
        {
            Close?.Invoke(e);
        }

        public override void Render(SpriteBatch batch, int x, int y, Palette pal)
        {
            base.Render(batch, x, y, pal);
            batch.End();

            // The rebind message is used only when both badKey and badBind are non-null.
            var message = badBind is null || badKey is null ? StringCache.Format(UnbindErrorText, crucialBind) : StringCache.Format(RebindErrorText, badKey, badBind, crucialBind);

            // The text area is the window minus one tile on every side.
            var textBounds = new Rectangle(
                x, y, Rect.Width * Core.TileSize, Rect.Height * Core.TileSize
            ).Deflate(Core.TileSize);

            // The wrapped size is measured at this width so the block can be centered; for
            // example, a 300-pixel area holding 200 pixels of text starts 50 pixels in.
            var stringSize = MainFont.Measure(message, true, textBounds.Width, textBounds.Height);
            var messageBounds = new Rectangle(
                textBounds.Left + (textBounds.Width - (int)stringSize.Width) / 2,
                textBounds.Top + (textBounds.Height - (int)stringSize.Height) / 2,
                (int)stringSize.Width, (int)stringSize.Height
            );

            MainFont.DrawInto(
                message, messageBounds,
                Core.Colors.TextColor, HAlign.Left, VAlign.Center,
                true, true, Core.Colors.TextStroke
            );

            // Rect offsets are in tiles; subtracting them gives the window origin for the help
            // line.
            var windowX = x - Rect.Left * Core.TileSize;
            var windowY = y - Rect.Top * Core.TileSize;

            Window.DrawHelpText(HelpText, windowX, windowY);

            batch.BeginPalette();
        }
    }
}
