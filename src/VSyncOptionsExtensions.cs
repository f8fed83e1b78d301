using System;
using System.Linq;
using Franca;
using Franca.Localization;

namespace RalsaFen
{
	/// <summary>
	/// Maps each vertical sync mode to the option label shown in menus, plus the menu order of the
	/// modes. Default is plain vertical sync, so it shows as on.
	/// </summary>
	public static class VSyncOptionsExtensions
	{
		public static string GetOptionText(this VSyncOptions vsync)
		{
			switch (vsync)
			{
				case VSyncOptions.Adaptive: return AdaptiveText;
				case VSyncOptions.Off: return OffText;
				default: return OnText;
			}
		}

		[Localizable(false, "Vertical sync option is on")]
		public static string OnText = "On";

		[Localizable(false, "Vertical sync option is set to adaptive")]
		public static string AdaptiveText = "Adaptive";

		[Localizable(false, "Vertical sync option is off")]
		public static string OffText = "Off";

		/// <summary>
		/// Ordered for UI menu choice.
		/// </summary>
		public static readonly VSyncOptions[] EnumValues = EnumHelper.GetValues<VSyncOptions>()
			.OrderBy(v => (int)v)
			.ToArray();
	}
}
