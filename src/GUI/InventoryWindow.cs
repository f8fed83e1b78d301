/*
 * Menu window with a single InventoryRectMain child, to which it forwards reset, movement, accept,
 * special and close requests. The child reports closing through _Close, which relays to the public
 * Close delegate.
 */
using RalsaFen.Sprites;

namespace RalsaFen.GUI
{
    public class InventoryWindow : Window
    {
        public const int ItemCursorDefaultOffset = 6;

        public GuiCloseDelegate Close;

        private InventoryRectMain main;

        public InventoryWindow(GuiCloseDelegate close)
        {
            this.Close = close;
            this.AddChild(this.main = new InventoryRectMain(_Close));
        }

        public override void Reset()
        {
            this.main.Reset();
        }

        public override void Move(InputDirection dir, GameInput e)
        {
            this.main.Move(dir, e);
        }

        public override void Accept(GameInput e)
        {
            this.main.Accept(e);
        }

        public override void Special(GameInput e)
        {
            this.main.Special(e);
        }

        public override bool TryClose(GameInput e)
        {
            return this.main.TryClose(e);
        }

        /// <summary>
        /// The child holds this method rather than the delegate's value, so a later reassignment of
        /// Close still takes effect; null does nothing.
        /// </summary>
        private void _Close(GameInput e)
        {
            if (this.Close != null)
                this.Close(e);
        }
    }
}
