/*
 * Wraps the new-game header and main rect in one window, and forwards mode entry, reset, movement
 * and confirm to them.
 */
using Franca;

namespace RalsaFen.GUI
{
    public class NewGameWindow : Window
    {
        private NewGameRectHeader header;
        private NewGameRectMain main;
        public GuiCloseDelegate Close;

        public NewGameWindow(GuiCloseDelegate close)
        {
            Close = close;
            AddChild(header = new NewGameRectHeader());
            // The main rect closes through _Close, which reads the Close field at call time, so
            // the handler can be replaced after construction.
            AddChild(main = new NewGameRectMain(header, _Close));
        }
        public void EnterMode()
        {
            main.EnterMode();
        }
        public override void Reset()
        {
            header.Reset();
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
        private void _Close(GameInput e)
        {
            Close?.Invoke(e);
        }

    }
}
