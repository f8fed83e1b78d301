/*
 * Window that pairs an OptionsRectHeader with the options list placed beneath it. Move and accept
 * input go to the list, and the device config is saved to disk only when the base window agrees to
 * close.
 */
using RalsaFen.Sprites;
using Franca;
using Franca.Localization;

namespace RalsaFen.GUI {
	public class OptionsWindow : Window {
		OptionsRectHeader header;
		OptionsRectMain main;
		
		public OptionsWindow(GuiCloseDelegate close, GuiOpenDelegate open) {
			AddChild(header = new OptionsRectHeader());
			AddChild(main = new OptionsRectMain(header, close, open));
		}

		public override void Reset() {
			header.Reset();
			main.Reset();
		}
		public override void Move(InputDirection dir, GameInput e) { main.Move(dir, e); }
		public override void Accept(GameInput e) {
			main.Accept(e);
		}
		public override bool TryClose(GameInput e) {
			bool didClose = base.TryClose(e);
			if (didClose) DeviceConfig.Save();
			return didClose;
		}
	}
}
