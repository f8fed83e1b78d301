/*
 * Wraps BadBindRectMain in a window and provides static helpers that open it. The public
 * OpenDialog overloads turn BindType values into display strings and funnel into one private
 * routine. That routine plays the error sound, resets the window and its menu, centers the window
 * on screen, stores the message parts, and only then opens the menu. All input is forwarded to the
 * rect, which closes on any of it.
 */
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.GUI
{
    public class BadBindWindow : Window
    {
        private BadBindRectMain main;


        public BadBindWindow(GuiCloseDelegate close)
        {
            AddChild(main = new BadBindRectMain(close));
        }

        #region Open-helpers

        /// <summary>
        /// Unbind form: badKey and badBind stay null, which selects the unbind message.
        /// </summary>
        public static void OpenDialog(BindType crucialBind,
            BadBindWindow window, Menu menu, GuiOpenDelegate open)
        {
            // Converted through the cached string helper, keyed by the enum's integer value.
            var bind2str_crucial = StringCache.ToStringCached(crucialBind, (int)crucialBind);

            OpenDialog(default, default, bind2str_crucial, window, menu, open);
        }

        public static void OpenDialog(string badKey, BindType badBind, BindType crucialBind,
            BadBindWindow window, Menu menu, GuiOpenDelegate open)
        {
            var bind2str_bad = StringCache.ToStringCached(badBind, (int)badBind);
            var bind2str_crucial = StringCache.ToStringCached(crucialBind, (int)crucialBind);

            OpenDialog(badKey, bind2str_bad, bind2str_crucial, window, menu, open);
        }

        private static void OpenDialog(string badKey, string badBind, string crucialBind,
            BadBindWindow window, Menu menu, GuiOpenDelegate open)
        {
            Audio.PlaySound(AssetType.SfxWrong);

            window.Reset();
            menu.Reset();

            var usedBounds = window.CalculateWindowRect();
            // Centered in pixels from the tile-based bounds; for a 640-pixel-wide screen and a
            // rect ending at 352 pixels, X is 144.
            window.X = (Core.ScreenWidth - usedBounds.Right * Core.TileSize) / 2;
            window.Y = (Core.ScreenHeight - usedBounds.Bottom * Core.TileSize) / 2;
            // Moves the window down by half of HelpTextSize, so the centering takes the help line
            // into account as well as the rect.
            window.Y += Window.HelpTextSize / 2;
            // The props are stored before the menu opens, so the first render already has the
            // message.
            window.SetProps(badKey, badBind, crucialBind);

            open?.Invoke(menu);
        }
        public void SetProps(string badKey, string badBind, string crucialBind)
            => this.main.SetProps(badKey, badBind, crucialBind);

        public void SetProps(string crucialBind)
            => main.SetProps(null, null, crucialBind);

        #endregion


        public override void Reset()
        {
            main.Reset();
        }

        public override void Move(InputDirection dir, GameInput e)
        {
            main.Move(dir, e);
        }

        public override void Accept(GameInput e)
        {
            main.Accept(e);
        }

        public override void Special(GameInput e)
        {
            main.Special(e);
        }
    }
}
