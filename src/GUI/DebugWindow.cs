/*
 * Window holding one DebugRectMain panel; it passes the close and open callbacks to the panel and
 * forwards reset, move and accept input to it.
 */
using RalsaFen.Sprites;
using Franca;

namespace RalsaFen.GUI {
	public class DebugWindow : Window {
		DebugRectMain main;
		public DebugWindow(GuiCloseDelegate close, GuiOpenDelegate open) {
			AddChild(main = new DebugRectMain(close, open));
		}

		public override void Reset() {
			main.Reset();
		}
		public override void Move(InputDirection dir, GameInput e) { main.Move(dir, e); }
		public override void Accept(GameInput e) { main.Accept(e); }
	}
}
