/*
 * Maps each BindType to the label shown in the options menu and to the category, gameplay or menu,
 * within which Bindings looks for conflicting buttons. Labels are public static fields, so
 * assigning one changes what GetOptionText returns, and bind types with no label fall back to
 * their enum name.
 */
using Franca.Localization;
using System;
using System.Linq;

namespace RalsaFen
{
	public static class BindTypeExtensions
	{
		/// <summary>
		/// Every BindType value in ascending numeric order; Bindings walks this array to build and
		/// repair the JSON config.
		/// </summary>
		public static readonly BindType[] EnumValues = Franca.EnumHelper.GetValues<BindType>().OrderBy(v => (int)v).ToArray();

		[Localizable(false, "Text for up keybind in options menu")]
		public static string UpText = "Up";

		[Localizable(false, "Text for left keybind in options menu")]
		public static string LeftText = "Left";

		[Localizable(false, "Text for down keybind in options menu")]
		public static string DownText = "Down";

		[Localizable(false, "Text for right keybind in options menu")]
		public static string RightText = "Right";

		[Localizable(false, "Text for main (jump) keybind in options menu")]
		public static string MainText = "Jump";
		
		[Localizable(false, "Text for alt (run/carry/attack) keybind in options menu")]
		public static string AltText = "Run/Carry/Attack";
		
		[Localizable(false, "Text for special ability keybind in options menu")]
		public static string SpecialText = "Special";
		
		[Localizable(false, "Text for keybind which opens the menu in options menu")]
		public static string OpenMenuText = "Open Menu/Warp";
		
		[Localizable(false, "Text for keybind which opens the inventory in options menu")]
		public static string OpenInventoryText = "Inventory/Pause";

		[Localizable(false, "Text for up (in menus only) keybind in options menu")]
		public static string UpMenuText = "Up (Menu)";

		[Localizable(false, "Text for left (in menus only) keybind in options menu")]
		public static string LeftMenuText = "Left (Menu)";

		[Localizable(false, "Text for down (in menus only) keybind in options menu")]
		public static string DownMenuText = "Down (Menu)";

		[Localizable(false, "Text for right (in menus only) keybind in options menu")]
		public static string RightMenuText = "Right (Menu)";

		[Localizable(false, "Text for accept (in menus only) keybind in options menu")]
		public static string AcceptText = "Accept";

		[Localizable(false, "Text for cancel (in menus only) keybind in options menu")]
		public static string CancelText = "Cancel";

		[Localizable(false, "Text for special menu function keybind in options menu")]
		public static string Menu3Text = "Menu 3";
		
		public static string GetOptionText(this BindType bind)
		{
			switch (bind)
			{
				// A type with no label returns its cached enum name and writes a console line on
				// every call.
				default:
					var name = StringCache.ToStringCached(bind, (int)bind);
					Console.WriteLine(StringCache.Format("Localization text unavailable for BindType '{0}'", name));
					return name;
				case BindType.Up: return UpText;
				case BindType.Left: return LeftText;
				case BindType.Down: return DownText;
				case BindType.Right: return RightText;
				case BindType.Main: return MainText;
				case BindType.Alt: return AltText;
				case BindType.Special: return SpecialText;
				case BindType.OpenMenu: return OpenMenuText;
				case BindType.OpenInventory: return OpenInventoryText;
				case BindType.MenuUp: return UpMenuText;
				case BindType.MenuLeft: return LeftMenuText;
				case BindType.MenuDown: return DownMenuText;
				case BindType.MenuRight: return RightMenuText;
				case BindType.Accept: return AcceptText;
				case BindType.Cancel: return CancelText;
				case BindType.Menu3: return Menu3Text;
			}
		}

		/// <summary>
		/// The seven menu-navigation binds are Menu, and any other type counts as Gameplay.
		/// Bindings.Bind only looks for clashes within one category, so the same button can serve
		/// as both a gameplay bind and a menu bind.
		/// </summary>
		public static BindCategory GetCategory(this BindType bind)
		{
			switch (bind)
			{
				default:
					return BindCategory.Gameplay;
				case BindType.MenuUp:
				case BindType.MenuLeft:
				case BindType.MenuDown:
				case BindType.MenuRight:
				case BindType.Accept:
				case BindType.Cancel:
				case BindType.Menu3:
					return BindCategory.Menu;
			}
		}
	}
}
