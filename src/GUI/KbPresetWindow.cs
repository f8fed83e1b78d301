/*
 * Window that stacks a header, the preset list and a footer. The list is given the header and the
 * close callback, and the footer is given the list. Only move and accept input reach the list.
 */
using System;
using RalsaFen.Sprites;
using Franca;

namespace RalsaFen.GUI {
	public class KbPresetWindow : Window {
		KbPresetRectHeader header;
		KbPresetRectMain main;
		KbPresetRectFooter footer;

		public KbPresetWindow(GuiCloseDelegate close) {
			AddChild(header = new KbPresetRectHeader());
			AddChild(main = new KbPresetRectMain(header, close));
			AddChild(footer = new KbPresetRectFooter(main));
		}

		public override void Reset() {
			header.Reset();
			main.Reset();
			footer.Reset();
		}
		public override void Move(InputDirection dir, GameInput e) { main.Move(dir, e); }
		public override void Accept(GameInput e) {
			main.Accept(e);
		}
		public override bool TryClose(GameInput e) {
			bool didClose = base.TryClose(e);

			// Mark in DeviceConfig that player has chosen a preset
			if (didClose) {
				Console.WriteLine("Setting ChoseKbPreset in DeviceConfig to true and saving");
				// The flag is set only when the config root is a JSON object, but the config is
				// saved either way.
				if (DeviceConfig.ConfigRoot.IsObject) DeviceConfig.ConfigRoot["ChoseKbPreset"] = JVal.True;
				DeviceConfig.Save();
			}

			return didClose;
		}
	}
}
