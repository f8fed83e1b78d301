/*
 * Combines a header, a main area and a footer into one arcade window, and sends movement and
 * accept input straight to the main area. The main area reports closing through this window's
 * private Close. Close calls the outer close callback first. Then, unless the close was canceled
 * and only when the main area has a cursor position, it starts the minigame for that position.
 */
using System;
using Franca;
using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.GUI {
    public class ArcadeWindow : Window {
        public const int RequiredCoins = 10;

        private ArcadeRectHeader header;
        private ArcadeRectMain main;
        private ArcadeRectFooter footer;
        private GuiCloseDelegate close;
        private Action<ArcadeRectMain.CursorPos> startMinigame;

        public ArcadeWindow(GuiCloseDelegate close, Action<ArcadeRectMain.CursorPos> startMinigame) {
            this.close = close;
            this.startMinigame = startMinigame;

            AddChild(header = new ArcadeRectHeader());
            // The main area gets this window's Close as its close callback, so every close goes
            // through the minigame check below.
            AddChild(main = new ArcadeRectMain(header, Close));
            AddChild(footer = new ArcadeRectFooter(main));
        }

        public override void Reset() {
            header.Reset();
            main.Reset();
            footer.Reset();
            // This runs after main.Reset so the footer's top follows the main area's bottom as it
            // is after its reset. Only the top changes; the left edge and size are kept.
            footer.Rect = new Rectangle(footer.Rect.Left, main.Rect.Bottom, footer.Rect.Width, footer.Rect.Height);
        }

        public override void Move(InputDirection dir, GameInput e) {
            main.Move(dir, e);
        }

        public override void Accept(GameInput e) {
            main.Accept(e);
        }

        private void Close(GameInput e, bool canceled) {
            if (close != null) {
                close(e);
            }
            if (!canceled && startMinigame != null) {
                if (main.CurrentCursor.HasValue) {
                    startMinigame(main.CurrentCursor.Value);
                }
            }
        }
    }
}
