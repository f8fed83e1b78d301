/*
 * Window holding one KbOptionsRectMain panel that forwards reset, move, accept and special input
 * to it, and asks the panel whether a close request may go ahead.
 */
using RalsaFen.Sprites;
using Franca;

namespace RalsaFen.GUI {
	public class KbOptionsWindow : Window {
		KbOptionsRectMain main;
		public KbOptionsWindow(GuiCloseDelegate close, GuiOpenDelegate open) {
			AddChild(main = new KbOptionsRectMain(close, open));
		}

		public override void Reset() {
			main.Reset();
		}
		public override void Move(InputDirection dir, GameInput e) { main.Move(dir, e); }
		public override void Accept(GameInput e) { main.Accept(e); }
		public override void Special(GameInput e) { main.Special(e); }
		public override bool TryClose(GameInput e) {
			bool didClose = main.TryClose(e);
			// Device config is written only when the panel agrees to close.
			if (didClose) DeviceConfig.Save();
			return didClose;
		}
	}
}
