/*
 * Adapts the generic binding options screen to the keyboard by forwarding each binding step to
 * KbBindings, showing key glyphs in the keyboard font and reacting only to keyboard devices. The
 * base class drives the flow: it starts binding, polls the pressed key, then binds or unbinds by
 * type and slot index.
 */
using Franca;
using Franca.Gui;
using Localized = Franca.Localization.LocalizableAttribute;

namespace RalsaFen.GUI {
	public class KbOptionsRectMain : ControllerBaseOptionsRectMain<Key> {
		[Localized(false, "Directions shown while binding keyboard key")]
		public static string BindingHelp = "Press any key to bind key";

		public override string BindingHelpText { get { return BindingHelp; } }

		public KbOptionsRectMain(GuiCloseDelegate close, GuiOpenDelegate open)
			: base(close, open) {
		}

		protected override bool IsCorrectInputDevice(InputDevice device) {
			return device == InputDevice.Keyboard;
		}

		protected override IFont GetFont() {
			return Core.KeyboardFont;
		}

		protected override void StartBinding() {
			KbBindings.StartBinding(Core.Container.Input);
		}

		protected override bool Unbind(BindType type, int index) {
			// Passes the slot index through Calc.Clamp with bounds 0 and MaxBinds before
			// unbinding, so an index past either end is not forwarded unchanged.
			return KbBindings.Unbind(type, Calc.Clamp(index, 0, MaxBinds));
		}

		protected override bool TryGetBind(BindType type, out System.Collections.Generic.List<Key?> binds) {
			return KbBindings.CurrentBindings.TryGetValue(type, out binds);
		}

		protected override string GetBindChar(Key button) { return KbBindings.GetKeyChar(button, Core.Container.Input); }
		protected override Key? GetBindPressed(InputHandler input) { return KbBindings.GetBindPressed(input); }
		protected override bool Bind(Key button, BindType type, int index, out BindType crucialBind) {
			return KbBindings.Bind(button, type, index, out crucialBind);
		}
	}
}
