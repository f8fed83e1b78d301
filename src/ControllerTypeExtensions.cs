/*
 * Maps each ControllerType to the text shown for it in option menus and exposes every enum value
 * in numeric order for building the menu choices. The texts live in mutable static fields with
 * Localizable attributes, and GetOptionText reads their current values on each call. Values with
 * no text field fall back to a cached enum name and log a warning.
 */
using System;
using System.Linq;
using Franca;
using Franca.Localization;

namespace RalsaFen
{
	public static class ControllerTypeExtensions
	{
		public static string GetOptionText(this ControllerType controller)
		{
			switch (controller)
			{
				case ControllerType.Keyboard: return KeyboardText;
				case ControllerType.NintendoSwitchGamepad: return SwitchText;
				case ControllerType.PlayStationGamepad: return PlayStationText;
				case ControllerType.SnesUsbGamepad: return SnesText;
				case ControllerType.XboxGamepad: return XboxText;
				case ControllerType.XInputGamepad: return XInputText;
				default:
					// Unmapped values still return something printable: the name comes from
					// StringCache keyed by the numeric value, and the warning is written to the
					// console on each such call.
					string name = StringCache.ToStringCached(controller, (int)controller);
					Console.WriteLine(StringCache.Format(
						"Localization text unavailable for ControllerType '{0}'",
						name));
					return name;
			}
		}

		/// <summary>
		/// Each text field holds the English default. The fields are not readonly, so any
		/// reassignment shows up on the next GetOptionText call.
		/// </summary>
		[Localizable(false, "Option is set to keyboard")]
		public static string KeyboardText = "Keyboard";

		[Localizable(false, "Option is set to generic xinput layout")]
		public static string XInputText = "XInput";

		[Localizable(false, "Option is set to Xbox One/SX gamepad layout")]
		public static string XboxText = "Xbox";

		[Localizable(false, "Option is set to Nintendo Switch gamepad layout")]
		public static string SwitchText = "Switch";

		[Localizable(false, "Option is set to PlayStation gamepad layout")]
		public static string PlayStationText = "PlayStation";

		[Localizable(false, "Option is set to SNES gamepad layout")]
		public static string SnesText = "SNES";

		/// <summary>
		/// Ordered for UI menu choice.
		/// </summary>
		public static readonly ControllerType[] EnumValues = EnumHelper.GetValues<ControllerType>()
			.OrderBy(v => (int)v)
			.ToArray();
	}
}
