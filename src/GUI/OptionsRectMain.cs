/*
 * Shows the scrollable list of game options, changes them in response to input and records each
 * change with DeviceConfig.SaveOption. The CursorPos order is the one index shared by allOptions,
 * the scroll selection and renderActions, so the selected row maps to the enum value that
 * ChangeOption and the help-line choice switch on. Left, right and accept go through ChangeOption,
 * which updates Core or Audio, saves the value and plays the move sound. The two rebind rows
 * instead open child menus through the Open callback. Reset creates the scroll state and is the
 * only place the cheat flag is read.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RalsaFen.Sprites;
using Franca;
using Franca.Localization;

namespace RalsaFen.GUI {
	public class OptionsRectMain : WindowRect {
		#region Variables and definitions

		/// <summary>
		/// Declaration order is display order: allOptions sorts by value and Render adds one row
		/// action per entry in the same order, so a new option needs the matching place in both.
		/// The cheat entries must stay last, because OptionsCount hides them by trimming NumCheats
		/// from the end.
		/// </summary>
		enum CursorPos {
			Language,
			Volume, SoundVolume, MusicVolume, VoiceVolume,
			Fullscreen, VSync, Scaling, CRTFilter, ReduceFlashing,
			RebindKeyboard, KeyboardLayout,
			RebindGamepad, GamepadLayout, LStickMove, RStickMove, F11Fullscreen, AltEnterFullscreen,
			AntiGravCheat, GodModeCheat, LevelSkipCheat, DebugMenuCheat,
		}

		[Franca.Localization.LocalizableAttribute(false, "Directions shown above options window for options with multiple values")]
		public static string ChangeHelp = "[[MENULEFT]][[MENURIGHT]]Change value [[CANCEL]]Back";
		[Franca.Localization.LocalizableAttribute(false, "Directions shown above options window for options with on/off values")]
		public static string ToggleHelp = "[[ACCEPT]]Toggle value [[CANCEL]]Back";
		[Franca.Localization.LocalizableAttribute(false, "Directions shown above options window for keyboard/gamepad rebinding option")]
		public static string RebindHelp = "[[ACCEPT]]Open [[CANCEL]]Back";

		[Franca.Localization.LocalizableAttribute(false, "Options text for language selection")]
		public static string LanguageText = "Language";
		[Franca.Localization.LocalizableAttribute(false, "Options text for master volume")]
		public static string VolumeText = "Volume";
		[Franca.Localization.LocalizableAttribute(false, "Options text for sfx volume")]
		public static string SoundVolumeText = "Sound volume";
		[Franca.Localization.LocalizableAttribute(false, "Options text for music volume")]
		public static string MusicVolumeText = "Music volume";
		[Franca.Localization.LocalizableAttribute(false, "Options text for voice over volume")]
		public static string VoiceVolumeText = "Voice volume";
		[Franca.Localization.LocalizableAttribute(false, "Options text for fullscreen selection")]
		public static string FullscreenText = "Fullscreen";
		[Franca.Localization.LocalizableAttribute(false, "Options text for vsync selection")]
		public static string VSyncText = "VSync";
		[Franca.Localization.LocalizableAttribute(false, "Options text for determining how to scale the screen, either by full pixels, or with some interpolation")]
		public static string ScalingText = "Scaling";
		[Franca.Localization.LocalizableAttribute(false, "Value text for 'Fill' scaling selection, which scales the screen using some minor interpolation")]
		public static string FillScalingText = "Fill";
		[Franca.Localization.LocalizableAttribute(false, "Value text for 'Precise' scaling selection, which indicates the screen is only ever scaled up by a whole number, ie x2, x3, x4")]
		public static string PreciseScalingText = "Precise";
		[Franca.Localization.LocalizableAttribute(false, "Options text for CRT filter")]
		public static string CRTFilterText = "CRT filter";
		[Franca.Localization.LocalizableAttribute(false, "Options text for reduced flashing (of colors in game, ie for those with photosensitivity)")]
		public static string ReduceFlashingText = "Reduce flashing";
		[Franca.Localization.LocalizableAttribute(false, "Options text to keyboard rebinding menu")]
		public static string KeyboardRebindText = "Rebind keyboard";
		[Franca.Localization.LocalizableAttribute(false, "Options text for setting keyboard layout")]
		public static string KeyboardLayoutText = "Keyboard layout";
		[Franca.Localization.LocalizableAttribute(false, "Options text to enter rebinding menu")]
		public static string GamepadRebindText = "Rebind gamepad";
		[Franca.Localization.LocalizableAttribute(false, "Options text for setting gamepad layout")]
		public static string GamepadLayoutText = "Gamepad layout";
		[Franca.Localization.LocalizableAttribute(false, "Option is set to automatic gamepad layout")]
		public static string GamepadLayoutAutoText = "Auto";
		[Franca.Localization.LocalizableAttribute(false, "Options text for setting whether player can move with left analog stick")]
		public static string LStickMoveText = "Move with left stick";
		[Franca.Localization.LocalizableAttribute(false, "Options text for setting whether player can move with right analog stick")]
		public static string RStickMoveText = "Move with right stick";
		[Franca.Localization.LocalizableAttribute(false, "Options text for whether F11 toggles fullscreen on and off")]
		public static string F11FullscreenText = "F11 toggles fullscreen";
		[Franca.Localization.LocalizableAttribute(false, "Options text for whether alt+enter toggles fullscreen on and off")]
		public static string AltEnterFullscreenText = "Alt+enter fullscreens";
		[Franca.Localization.LocalizableAttribute(false, "Options text for anti-grav cheat")]
		public static string AntiGravText = "Anti-grav cheat";
		[Franca.Localization.LocalizableAttribute(false, "Options text for god mode cheat")]
		public static string GodModeText = "God mode cheat";
		[Franca.Localization.LocalizableAttribute(false, "Options text for level skip cheat")]
		public static string LevelSkipText = "Level skip cheat";
		[Franca.Localization.LocalizableAttribute(false, "Options text for debug menu unlocked")]
		public static string DebugMenuText = "Debug menu (F2)";


		/// <summary>
		/// Rows whose help line reads as a toggle; Scaling is here because it only flips between
		/// Fill and Precise.
		/// </summary>
		static readonly List<CursorPos> toggleOptions = new List<CursorPos>() {
			CursorPos.Fullscreen, CursorPos.VSync, CursorPos.Scaling, CursorPos.CRTFilter, CursorPos.ReduceFlashing,
			CursorPos.LStickMove, CursorPos.RStickMove, CursorPos.F11Fullscreen, CursorPos.AltEnterFullscreen,
			CursorPos.AntiGravCheat, CursorPos.GodModeCheat, CursorPos.LevelSkipCheat, CursorPos.DebugMenuCheat
		};

		/// <summary>
		/// Rows that open a child menu and get the open/back help line; any row in neither list
		/// gets ChangeHelp.
		/// </summary>
		static readonly List<CursorPos> rebindOptions = new List<CursorPos>() {
			CursorPos.RebindKeyboard, CursorPos.RebindGamepad
		};

		[Franca.Localization.LocalizableAttribute(false, "Option is turned on/enabled")]
		public static string OnText = "On";
		[Franca.Localization.LocalizableAttribute(false, "Option is turned off/disabled")]
		public static string OffText = "Off";

		/// <summary>
		/// Passed to the base as the rect size; Render multiplies the rect by Core.TileSize, so
		/// these count tiles, not pixels.
		/// </summary>
		public const int WindowWidth = 22, WindowHeight = 13;
		/// <summary>
		/// Rows drawn at once, and the page size given to ScrollableWindow.
		/// </summary>
		public const int VisibleRows = 12;
		/// <summary>
		/// Must equal the number of cheat entries at the end of CursorPos, AntiGravCheat through
		/// DebugMenuCheat.
		/// </summary>
		public const int NumCheats = 4;

		static CursorPos[] allOptions = Enum.GetValues(typeof(CursorPos)).Cast<CursorPos>()
			.OrderBy(v => (int)v).ToArray();
		/// <summary>
		/// Holds the selection, the first visible row (View) and the cursor row within the view
		/// (Relative); Move updates it and Render reads it.
		/// </summary>
		ScrollableWindowState scroll;
		/// <summary>
		/// Copied from Core.CheatsEnabled only on Reset, so a later change to that flag shows or
		/// hides the cheat rows after the next Reset.
		/// </summary>
		bool cheatsEnabled;
		/// <summary>
		/// One drawing action per option, indexed like allOptions and given the row's y. The
		/// lambdas capture the batch, optionLeft and optionRight of the Render call that builds
		/// them.
		/// </summary>
		List<Action<int>> renderActions;

		/// <summary>
		/// Selectable rows: 22 with cheats enabled, 22 − 4 = 18 without.
		/// </summary>
		public int OptionsCount {
			get {
				if (allOptions == null) return 0;
				return allOptions.Length - (cheatsEnabled ? 0 : NumCheats);
			}
		}

		/// <summary>
		/// A selection outside 0..OptionsCount−1 reads as Language, so Accept and ChangeOption then
		/// act on the language row.
		/// </summary>
		CursorPos cursor {
			get {
				if (scroll.Selected < 0 || scroll.Selected >= OptionsCount) return CursorPos.Language;
				return allOptions[scroll.Selected];
			}
		}
		#endregion

		/// <summary>
		/// Placed at the header's left and bottom so the list sits directly below it. The child
		/// windows and menus are built once here and reset each time they are opened.
		/// </summary>
		public OptionsRectMain(OptionsRectHeader header, GuiCloseDelegate close, GuiOpenDelegate open)
			: base(header.Rect.Left, header.Rect.Bottom, WindowWidth, WindowHeight) {
			Open = open;
			kbOptionsWindow = new KbOptionsWindow(close, open);
			kbOptionsMenu = new Menu(kbOptionsWindow);
			gpOptionsWindow = new GpOptionsWindow(close, open);
			gpOptionsMenu = new Menu(gpOptionsWindow);
		}


		/// <summary>
		/// Starts a new scroll state, rereads the cheat flag and resets both child menus, so a
		/// reopened list starts from fresh state.
		/// </summary>
		public override void Reset() {
			scroll = new ScrollableWindowState();
			cheatsEnabled = Core.CheatsEnabled;

			kbOptionsWindow.Reset();
			kbOptionsMenu.Reset();
			gpOptionsWindow.Reset();
			gpOptionsMenu.Reset();
		}

		#region Menu navigation
		public GuiOpenDelegate Open;
		KbOptionsWindow kbOptionsWindow;
		Menu kbOptionsMenu;
		GpOptionsWindow gpOptionsWindow;
		Menu gpOptionsMenu;

		/// <summary>
		/// Every value row steps forward with ChangeOption(1) and returns, so the move sound from
		/// ChangeOption is the only sound. Only the two rebind rows reach the accept sound, after
		/// their child menu is opened.
		/// </summary>
		public void Accept(GameInput e) {
			switch (cursor) {
				case CursorPos.Language:
				case CursorPos.Volume:
				case CursorPos.SoundVolume:
				case CursorPos.MusicVolume:
				case CursorPos.VoiceVolume:
				case CursorPos.Fullscreen:
				case CursorPos.VSync:
				case CursorPos.Scaling:
				case CursorPos.CRTFilter:
				case CursorPos.ReduceFlashing:
				case CursorPos.KeyboardLayout:
				case CursorPos.GamepadLayout:
				case CursorPos.LStickMove:
				case CursorPos.RStickMove:
				case CursorPos.F11Fullscreen:
				case CursorPos.AltEnterFullscreen:
				case CursorPos.AntiGravCheat:
				case CursorPos.GodModeCheat:
				case CursorPos.LevelSkipCheat:
				case CursorPos.DebugMenuCheat:
					ChangeOption(1);
					return;
				case CursorPos.RebindKeyboard:
					OpenKbOptions();
					break;
				case CursorPos.RebindGamepad:
					OpenGpOptions();
					break;
			}

			Menu.PlayAcceptSound();
		}

		/// <summary>
		/// Applies one step to the option under the cursor, with inc −1 for left and +1 for right
		/// or accept. Numeric and enum options move by inc, on/off options flip whatever its sign,
		/// and each branch saves the new value. The rebind rows fall to default and return without
		/// sound.
		/// </summary>
		public void ChangeOption(int inc) {
			// Volume step is ±0.1, so ten presses cover the whole 0 to 1 range.
			double amt = inc / 10.0;
			switch (cursor) {
				case CursorPos.Language:
					// Language ids are assumed contiguous from MinLanguage to MaxLanguage; stepping
					// past either end clamps rather than wraps.
					AssetType langID = (AssetType)((int)Core.CurrentLanguage + inc);
					if ((int)langID < (int)AssetType.MinLanguage) langID = AssetType.MinLanguage;
					else if ((int)langID > (int)AssetType.MaxLanguage) langID = AssetType.MaxLanguage;
					Core.ChangeLanguage(langID);

					// Updates the language name in device config
					try {
						// Any exception from the asset lookup or the save is swallowed; the
						// language change made above stays in effect either way.
						DeviceConfig.SaveOption("Language", Assets.Get<Franca.Localization.GameLanguage>(Core.CurrentLanguage).Name);
					}
					catch { }
					break;
				case CursorPos.Volume:
					// Clamped after adding: at 0.95, one step right gives 1.05, which is stored as
					// 1.
					Audio.MasterVolume = Calc.Clamp(Audio.MasterVolume + amt, 0, 1);
					DeviceConfig.SaveOption("MasterVolume", Audio.MasterVolume, 2);
					break;
				case CursorPos.SoundVolume:
					Audio.SfxVolume = Calc.Clamp(Audio.SfxVolume + amt, 0, 1);
					DeviceConfig.SaveOption("SoundVolume", Audio.SfxVolume, 2);
					break;
				case CursorPos.MusicVolume:
					Audio.MusicVolume = Calc.Clamp(Audio.MusicVolume + amt, 0, 1);
					DeviceConfig.SaveOption("MusicVolume", Audio.MusicVolume, 2);
					break;
				case CursorPos.VoiceVolume:
					Audio.VoiceVolume = Calc.Clamp(Audio.VoiceVolume + amt, 0, 1);
					DeviceConfig.SaveOption("VoiceVolume", Audio.VoiceVolume, 2);
					break;
				case CursorPos.Fullscreen:
					Core.ToggleFullscreen();
					break;
				case CursorPos.VSync:
					// Stepping wraps both ways: below 0 goes to the last VSyncOptions value, and
					// past the last goes to VSyncOptions.Default.
					Core.VSync += inc;
					VSyncOptions maxVSync = VSyncOptionsExtensions.EnumValues[VSyncOptionsExtensions.EnumValues.Length - 1];
					if ((int)Core.VSync < 0) Core.VSync = maxVSync;
					else if ((int)Core.VSync > (int)maxVSync) Core.VSync = VSyncOptions.Default;

					Core.Container.ApplyVSync(Core.VSync);
					DeviceConfig.SaveOption("VSync", Core.VSync, (int)Core.VSync);
					break;
				case CursorPos.Scaling:
					// Toggles ignore the sign of inc, so left, right and accept all flip the
					// value.
					Core.IntegerScaling = !Core.IntegerScaling;
					DeviceConfig.SaveOption("IntegerScaling", Core.IntegerScaling);
					break;
				case CursorPos.CRTFilter:
					Core.NTSC = !Core.NTSC;
					DeviceConfig.SaveOption("CRTShader", Core.NTSC);
					// The achievement unlock is called each time the filter is turned on; turning
					// it off does nothing more.
					if (Core.NTSC) Core.Achievements.Unlock(Achievement.GetAchievement("MAXIMUM_NOSTALGIA"));
					break;
				case CursorPos.ReduceFlashing:
					Core.ReduceFlashing = !Core.ReduceFlashing;
					DeviceConfig.SaveOption("ReduceFlashing", Core.ReduceFlashing);
					break;

				case CursorPos.AntiGravCheat:
					Core.AntiGrav = !Core.AntiGrav;
					DeviceConfig.SaveOption("AntiGrav", Core.AntiGrav);
					break;
				case CursorPos.GodModeCheat:
					Core.GodMode = !Core.GodMode;
					DeviceConfig.SaveOption("GodMode", Core.GodMode);
					break;
				case CursorPos.LevelSkipCheat:
					Core.SkipLevels = !Core.SkipLevels;
					DeviceConfig.SaveOption("SkipLevels", Core.SkipLevels);
					break;
				case CursorPos.DebugMenuCheat:
					Core.DebugMenuEnabled = !Core.DebugMenuEnabled;
					DeviceConfig.SaveOption("DebugMenu", Core.DebugMenuEnabled);
					break;

				case CursorPos.KeyboardLayout:
					// Wraps like VSync, except that past the last value it returns to
					// KeyboardType.Auto.
					Core.KeyboardLayout += inc;
					KeyboardType maxKb = KeyboardTypeExtensions.EnumValues[KeyboardTypeExtensions.EnumValues.Length - 1];
					if ((int)Core.KeyboardLayout < 0) Core.KeyboardLayout = maxKb;
					else if ((int)Core.KeyboardLayout > (int)maxKb) Core.KeyboardLayout = KeyboardType.Auto;
					DeviceConfig.SaveOption("KeyboardLayout", Core.KeyboardLayout, (int)Core.KeyboardLayout);
					// Drops the StringMacros cache after the layout changes, so its cached results
					// are not reused with the old layout.
					StringMacros.InvalidateCache();
					break;
				case CursorPos.GamepadLayout:
					// Wraps to ControllerType.Keyboard past the last value; FormatControllerLayout
					// shows that value as the Auto text.
					Core.GamepadLayout += inc;
					ControllerType maxGp = ControllerTypeExtensions.EnumValues[ControllerTypeExtensions.EnumValues.Length - 1];
					if ((int)Core.GamepadLayout < 0) Core.GamepadLayout = maxGp;
					else if ((int)Core.GamepadLayout > (int)maxGp) Core.GamepadLayout = ControllerType.Keyboard;
					DeviceConfig.SaveOption("GamepadLayout", Core.GamepadLayout, (int)Core.GamepadLayout);
					StringMacros.InvalidateCache();
					break;
				case CursorPos.LStickMove:
					// Core holds the disabled flag, but the saved LStickMove key holds its
					// inverse, the enabled state; RStickMove below does the same, while the F11
					// and Alt+Enter keys save the disabled flag as it is.
					Core.DisableLStickMove = !Core.DisableLStickMove;
					DeviceConfig.SaveOption("LStickMove", !Core.DisableLStickMove);
					break;
				case CursorPos.RStickMove:
					Core.DisableRStickMove = !Core.DisableRStickMove;
					DeviceConfig.SaveOption("RStickMove", !Core.DisableRStickMove);
					break;
				case CursorPos.F11Fullscreen:
					Core.DisableF11Fullscreen = !Core.DisableF11Fullscreen;
					DeviceConfig.SaveOption("DisableF11Fullscreen", Core.DisableF11Fullscreen);
					break;
				case CursorPos.AltEnterFullscreen:
					Core.DisableAltEnterFullscreen = !Core.DisableAltEnterFullscreen;
					DeviceConfig.SaveOption("DisableAltEnterFullscreen", Core.DisableAltEnterFullscreen);
					break;
				// Reached by the two rebind rows, which have no steppable value; no sound plays.
				default:
					return;
			}
			
			Menu.PlayMoveSound();
		}

		/// <summary>
		/// Left and right change the value and return, because ChangeOption plays its own sound. Up
		/// and down scroll over OptionsCount rows, so hidden cheat rows are skipped.
		/// </summary>
		public void Move(InputDirection dir, GameInput e) {
			if (dir == InputDirection.None) return;
			if (dir == InputDirection.Left || dir == InputDirection.Right) {
				ChangeOption(dir == InputDirection.Left ? -1 : 1);
				return;
			}
			
			if (dir == InputDirection.Up || dir == InputDirection.Down) {
				ScrollableWindow.MoveCursor(ref scroll, OptionsCount, VisibleRows, dir);
			}
			Menu.PlayMoveSound();
		}

		/// <summary>
		/// Resets the keyboard options window and menu, centres the window, marks the keyboard
		/// preset as chosen, and passes the menu to Open when a callback is set.
		/// </summary>
		public void OpenKbOptions() {
			kbOptionsWindow.Reset();
			kbOptionsMenu.Reset();

			Rectangle wndRect = kbOptionsWindow.CalculateWindowRect();
			// Centring example: with ScreenWidth 320, a rect right edge at 20 tiles and TileSize
			// 8, X = (320 − 160) / 2 = 80.
			kbOptionsWindow.X = (Core.ScreenWidth - wndRect.Right * Core.TileSize) / 2;
			kbOptionsWindow.Y = (Core.ScreenHeight - wndRect.Bottom * Core.TileSize) / 2;
			// Shifted down by half the help-text height, away from the help line drawn above the
			// window.
			kbOptionsWindow.Y += Window.HelpTextSize / 2;

			// Sets ChoseKbPreset to true in the in-memory config when it is absent, not a bool, or
			// false; a later DeviceConfig.Save, such as on KbOptionsWindow closing, writes it.
			if (DeviceConfig.ConfigRoot.IsObject) {
				if (!DeviceConfig.ConfigRoot.ContainsKey("ChoseKbPreset") ||
					!DeviceConfig.ConfigRoot["ChoseKbPreset"].IsBool ||
					((bool)DeviceConfig.ConfigRoot["ChoseKbPreset"]) == false
				) {
					Console.WriteLine("Setting ChoseKbPreset in DeviceConfig to true due to entering keyboard bind menu and saving");
					DeviceConfig.ConfigRoot["ChoseKbPreset"] = JVal.True;
				}
			}

			if (Open != null) Open(kbOptionsMenu);
		}

		public void OpenGpOptions() {
			gpOptionsWindow.Reset();
			gpOptionsMenu.Reset();

			Rectangle wndRect = gpOptionsWindow.CalculateWindowRect();
			gpOptionsWindow.X = (Core.ScreenWidth - wndRect.Right * Core.TileSize) / 2;
			gpOptionsWindow.Y = (Core.ScreenHeight - wndRect.Bottom * Core.TileSize) / 2;
			gpOptionsWindow.Y += Window.HelpTextSize / 2;

			if (Open != null) Open(gpOptionsMenu);
		}
		#endregion

		#region Rendering
		/// <summary>
		/// Draws the label left-aligned and the value right-aligned on one row, one pixel above
		/// optY.
		/// </summary>
		Point RenderTextOption(SpriteBatch batch, string text, string value, int optionLeft, int optionRight, int optY) {
			// Subtracting the value's measured width from the right edge makes the value end at
			// optionRight.
			int valueLeft = Calc.Floor(optionRight - MainFont.Measure(value, false, 0, 0).Width);

			MainFont.Draw(text, new Vector2(optionLeft, optY - 1), Core.Colors.TextColor, Core.Colors.TextStroke);
			MainFont.Draw(value, new Vector2(valueLeft, optY - 1), Core.Colors.TextColor, Core.Colors.TextStroke);
			return new Point(optionLeft, optY);
		}

		string FormatPercent(double value) {
			// Rounds to a whole percent: 0.7 gives "70%", and drift from repeated 0.1 steps such
			// as 0.30000000000000004 still shows 30%.
			int pct = Calc.Round(value * 100);
			return StringCache.Format("{0}%", StringCache.ToStringCached(pct));
		}

		string FormatOnOff(bool value) {
			return value ? OnText : OffText;
		}

		string FormatControllerLayout() {
			if (Core.GamepadLayout == ControllerType.Keyboard) return GamepadLayoutAutoText;
			return Core.GamepadLayout.GetOptionText();
		}

		/// <summary>
		/// Draws the frame through the base, then the rows, cursor, scroll indicators and help
		/// text. The batch is ended after the frame and restarted with BeginPalette at the end, so
		/// the other drawing runs between those two calls.
		/// </summary>
		public override void Render(SpriteBatch batch, int x, int y, Palette pal) {
			base.Render(batch, x, y, pal);
			batch.End();

			int optionHeight = 16;
			// Centres 12 rows of 16 pixels in the window height; with TileSize 16 that is (13 × 16
			// − 192) / 2 = 8 pixels above the first row.
			int yOptionsStart = y + (Rect.Height * Core.TileSize - VisibleRows * optionHeight) / 2;
			int optionLeft = x + 32;
			int optionRight = x + Rect.Width * Core.TileSize - 32;
			// Starts one row early because the loop adds optionHeight before drawing each row, so
			// the first row lands at yOptionsStart.
			int optY = yOptionsStart - optionHeight;

			int numOptions = OptionsCount;
			if (renderActions == null) {
				renderActions = new List<Action<int>>();
				renderActions.Add(curY => RenderTextOption(batch, LanguageText, Core.LanguageText, optionLeft, optionRight, curY));

				renderActions.Add(curY => RenderTextOption(batch, VolumeText, FormatPercent(Audio.MasterVolume), optionLeft, optionRight, curY));
				renderActions.Add(curY => RenderTextOption(batch, SoundVolumeText, FormatPercent(Audio.SfxVolume), optionLeft, optionRight, curY));
				renderActions.Add(curY => RenderTextOption(batch, MusicVolumeText, FormatPercent(Audio.MusicVolume), optionLeft, optionRight, curY));
				renderActions.Add(curY => RenderTextOption(batch, VoiceVolumeText, FormatPercent(Audio.VoiceVolume), optionLeft, optionRight, curY));

				renderActions.Add(curY => RenderTextOption(batch, FullscreenText, FormatOnOff(Core.Container.ScreenState == Core.FullscreenState), optionLeft, optionRight, curY));
				renderActions.Add(curY => RenderTextOption(batch, VSyncText, Core.VSync.GetOptionText(), optionLeft, optionRight, curY));
				renderActions.Add(curY => RenderTextOption(batch, ScalingText, Core.IntegerScaling ? PreciseScalingText : FillScalingText, optionLeft, optionRight, curY));
				renderActions.Add(curY => RenderTextOption(batch, CRTFilterText, FormatOnOff(Core.NTSC), optionLeft, optionRight, curY));
				renderActions.Add(curY => RenderTextOption(batch, ReduceFlashingText, FormatOnOff(Core.ReduceFlashing), optionLeft, optionRight, curY));

				renderActions.Add(curY => RenderTextOption(batch, KeyboardRebindText, "", optionLeft, optionRight, curY));
				renderActions.Add(curY => RenderTextOption(batch, KeyboardLayoutText, Core.KeyboardLayout.GetOptionText(), optionLeft, optionRight, curY));
				renderActions.Add(curY => RenderTextOption(batch, GamepadRebindText, "", optionLeft, optionRight, curY));
				renderActions.Add(curY => RenderTextOption(batch, GamepadLayoutText, FormatControllerLayout(), optionLeft, optionRight, curY));
				renderActions.Add(curY => RenderTextOption(batch, LStickMoveText, FormatOnOff(!Core.DisableLStickMove), optionLeft, optionRight, curY));
				renderActions.Add(curY => RenderTextOption(batch, RStickMoveText, FormatOnOff(!Core.DisableRStickMove), optionLeft, optionRight, curY));
				renderActions.Add(curY => RenderTextOption(batch, F11FullscreenText, FormatOnOff(!Core.DisableF11Fullscreen), optionLeft, optionRight, curY));
				renderActions.Add(curY => RenderTextOption(batch, AltEnterFullscreenText, FormatOnOff(!Core.DisableAltEnterFullscreen), optionLeft, optionRight, curY));
				renderActions.Add(curY => RenderTextOption(batch, AntiGravText, FormatOnOff(Core.AntiGrav), optionLeft, optionRight, curY));
				renderActions.Add(curY => RenderTextOption(batch, GodModeText, FormatOnOff(Core.GodMode), optionLeft, optionRight, curY));
				renderActions.Add(curY => RenderTextOption(batch, LevelSkipText, FormatOnOff(Core.SkipLevels), optionLeft, optionRight, curY));
				renderActions.Add(curY => RenderTextOption(batch, DebugMenuText, FormatOnOff(Core.DebugMenuEnabled), optionLeft, optionRight, curY));
			}

			// Draws up to VisibleRows rows from scroll.View and stops at OptionsCount, so hidden
			// cheat rows are never drawn.
			for (int row = 0; row < VisibleRows; row++) {
				if (allOptions == null || scroll.View + row >= numOptions) break;
				renderActions[scroll.View + row](optY += optionHeight);
			}

			int cursorY = yOptionsStart + scroll.Relative * optionHeight;
			Menu.DrawCursor(batch, new Vector2(optionLeft - 2, cursorY), true);
			
			ScrollableWindow.DrawScrollIndicators(
				batch, scroll, this, x, y, OptionsCount, VisibleRows);

			// Subtracts this rect's tile offset to get the window's pixel origin, from which
			// DrawHelpText positions the line.
			int wndL = x - Rect.Left * Core.TileSize, wndT = y - Rect.Top * Core.TileSize;
			// The help line follows the row under the cursor: toggle text, open text for rebind
			// rows, otherwise change text.
			if (toggleOptions.Contains(cursor)) {
				Window.DrawHelpText(ToggleHelp, wndL, wndT);
			} else if (rebindOptions.Contains(cursor)) {
				Window.DrawHelpText(RebindHelp, wndL, wndT);
			} else {
				Window.DrawHelpText(ChangeHelp, wndL, wndT);
			}

			batch.BeginPalette();
		}
		#endregion
	}
}
