/*
 * Runs the title screen menus. A main list of six options sits at fixed positions 16 pixels apart,
 * and each sub-menu wraps one window. Continue and Mods are greyed at Reset when no saves or mod
 * files are found. Their open methods check again and play the wrong sound instead of opening when
 * there is still nothing. A new game passes through the playstyle window first, whose follow-up
 * callback is OpenNewGame. Exit closes the parent of the current mode.
 */
using Franca;
using Franca.Localization;

namespace RalsaFen.GUI {
	public class TitlescreenMenu : MenuStack {
		#region Instances
		static TitlescreenMenu _instance;
		public static TitlescreenMenu Instance {
			get {
				if (_instance == null) _instance = new TitlescreenMenu();
				return _instance;
			}
		}
		#endregion
		
		#region Menu description texts
		[Localizable(false, "Main menu (titlescreen) option")]
		public static string NewGameText = "New game";
		[Localizable(false, "Main menu (titlescreen) option to continue previous game")]
		public static string ContinueText = "Continue";
		[Localizable(false, "Main menu (titlescreen) option to open options menu")]
		public static string OptionsText  = "Options";
		[Localizable(false, "Main menu (titlescreen) option to view credits")]
		public static string CreditsText  = "Credits";
		[Localizable(false, "Main menu (titlescreen) option to open list of mods (custom levels and player-made minigames)")]
		public static string ModsText     = "Mods";
		[Localizable(false, "Main menu (titlescreen) option to exit the game")]
		public static string ExitText     = "Exit";
		
		/// <summary>
		/// Adapters that fit the option callback signature and ignore the input event.
		/// </summary>
		void miNewGame(GameInput e)   { OpenDifficulty(); }
		void miContinue(GameInput e)  { OpenContinue();   }
		void miOptions(GameInput e)   { OpenOptions();    }
		void miCredits(GameInput e)   { OpenCredits();    }
		void miMods(GameInput e)      { OpenMods();       }
		#endregion
		
		#region Menus
		
		/// <summary>
		/// Kept as fields so Reset and the open methods can recolour them.
		/// </summary>
		private MenuOption continueOption, modsOption;
		
		private Menu mainMenu;
		
		NewGameWindow newGameWindow;
		Menu newGameMenu;
		
		DifficultyWindow difficultyWindow;
		Menu difficultyMenu;
		
		ContinueWindow continueWindow;
		Menu continueMenu;
		
		OptionsWindow optionsWindow;
		Menu optionsMenu;
		
		KbPresetWindow kbPresetWindow;
		Menu kbPresetMenu;
		
		ModsWindow modsWindow;
		Menu modsMenu;
		#endregion
		
		
		public TitlescreenMenu() {
			// Root menu
			int menuY = 148;
			mainMenu = new Menu(
				new MenuOption(() => NewGameText, new Point(240, menuY), HAlign.Center, miNewGame),
				continueOption = new MenuOption(() => ContinueText, new Point(240, menuY += 16), HAlign.Center, miContinue, null, null, false),
				new MenuOption(() => OptionsText, new Point(240, menuY += 16), HAlign.Center, miOptions),
				new MenuOption(() => CreditsText, new Point(240, menuY += 16), HAlign.Center, miCredits),
				modsOption = new MenuOption(() => ModsText, new Point(240, menuY += 16), HAlign.Center, miMods, null, null, false),
				new MenuOption(() => ExitText, new Point(240, menuY += 16), HAlign.Center, e => Core.CurrentMode.Parent.Close())
			){
				// The root list cannot be closed with cancel.
				CanClose = false,
				OnRender = WindowRect.RenderRootWindow
			};
			// New Game
			newGameWindow = new NewGameWindow(Cancel);
			newGameMenu = new Menu(newGameWindow);
			// Difficulty (for new game only)
			difficultyWindow = new DifficultyWindow(Cancel, OpenNewGame);
			difficultyMenu = new Menu(difficultyWindow);
			// Continue
			continueWindow = new ContinueWindow(Cancel);
			continueMenu = new Menu(continueWindow);
			// Options
			optionsWindow = new OptionsWindow(Cancel, Open);
			optionsMenu = new Menu(optionsWindow);
			// Key Presets
			kbPresetWindow = new KbPresetWindow(Cancel);
			kbPresetMenu = new Menu(kbPresetWindow);
			// Mods
			modsWindow = new ModsWindow();
			modsMenu = new Menu(modsWindow);
		}
		
		
		/// <summary>
		/// Forwards mode entry to the new game window only.
		/// </summary>
		public void EnterMode() {
			newGameWindow.EnterMode();
		}
		
		
		public override void Reset() {
			base.Reset();
			mainMenu.Reset();
			newGameWindow.Reset();
			newGameMenu.Reset();
			difficultyWindow.Reset();
			difficultyMenu.Reset();
			continueWindow.Reset();
			continueMenu.Reset();
			optionsWindow.Reset();
			optionsMenu.Reset();
			kbPresetWindow.Reset();
			kbPresetMenu.Reset();
			modsWindow.Reset();
			modsMenu.Reset();
			
			// Setting both colours to null undoes the greyed look applied in the other branch.
			if (continueWindow.HasAnySave()) {
				continueOption.TextColor  = continueOption.StrokeColor = null;
			} else {
				continueOption.TextColor   = Core.Colors.DisabledTextColor;
				continueOption.StrokeColor = Core.Colors.DisabledTextStroke;
			}
			if (modsWindow.HasAnyFile()) {
				modsOption.TextColor  = modsOption.StrokeColor = null;
			} else {
				modsOption.TextColor   = Core.Colors.DisabledTextColor;
				modsOption.StrokeColor = Core.Colors.DisabledTextStroke;
			}
		}
		
		public void OpenMain() {
			Open(mainMenu);
		}
		
		public void OpenNewGame() {
			newGameWindow.Reset();
			newGameMenu.Reset();
			Rectangle rect = newGameWindow.CalculateWindowRect();
			newGameWindow.X = (Core.ScreenWidth - rect.Right * Core.TileSize) / 2;
			// Unlike the other windows, no help text offset is added here.
			newGameWindow.Y = (Core.ScreenHeight - rect.Bottom * Core.TileSize) / 2;
			Open(newGameMenu);
		}

		public void OpenDifficulty() {
			difficultyWindow.Reset();
			difficultyMenu.Reset();
			Rectangle rect = difficultyWindow.CalculateWindowRect();
			difficultyWindow.X = (Core.ScreenWidth - rect.Right  * Core.TileSize) / 2;
			difficultyWindow.Y = (Core.ScreenHeight - rect.Bottom * Core.TileSize) / 2;
			difficultyWindow.Y += Window.HelpTextSize / 2;
			Open(difficultyMenu);
		}

		public void OpenContinue() {
			// The HasSaves flag is checked first, and HasAnySave runs only when it is false. With
			// neither, the option is greyed again and the wrong sound plays. Otherwise saves are
			// read after the reset and before the window is measured.
			if (!continueWindow.HasSaves && !continueWindow.HasAnySave()) {
				Audio.PlaySound(AssetType.SfxWrong);
				continueOption.TextColor   = Core.Colors.DisabledTextColor;
				continueOption.StrokeColor = Core.Colors.DisabledTextStroke;
			} else {
				Menu.PlayAcceptSound();
				continueWindow.Reset();
				continueMenu.Reset();
				continueWindow.ReadSaves();
				Rectangle rect = continueWindow.CalculateWindowRect();
				continueWindow.X = (Core.ScreenWidth - rect.Right  * Core.TileSize) / 2;
				continueWindow.Y = (Core.ScreenHeight - rect.Bottom * Core.TileSize) / 2;
				continueWindow.Y += Window.HelpTextSize / 2;
				continueOption.TextColor  = continueOption.StrokeColor = null;
				Open(continueMenu);
			}
		}

		public void OpenMods() {
			// Same pattern as OpenContinue, applied to mod files.
			if (!modsWindow.HasFiles && !modsWindow.HasAnyFile()) {
				Audio.PlaySound(AssetType.SfxWrong);
				modsOption.TextColor   = Core.Colors.DisabledTextColor;
				modsOption.StrokeColor = Core.Colors.DisabledTextStroke;
			} else {
				Menu.PlayAcceptSound();
				modsWindow.Reset();
				modsMenu.Reset();
				modsWindow.ReadFiles();
				Rectangle rect = modsWindow.CalculateWindowRect();
				modsWindow.X = (Core.ScreenWidth - rect.Right  * Core.TileSize) / 2;
				modsWindow.Y = (Core.ScreenHeight - rect.Bottom * Core.TileSize) / 2;
				modsWindow.Y += Window.HelpTextSize / 2;
				modsOption.TextColor  = modsOption.StrokeColor = null;
				Open(modsMenu);
			}
		}

		public void OpenOptions() {
			optionsWindow.Reset();
			optionsMenu.Reset();
			Rectangle rect = optionsWindow.CalculateWindowRect();
			optionsWindow.X = (Core.ScreenWidth - rect.Right  * Core.TileSize) / 2;
			optionsWindow.Y = (Core.ScreenHeight - rect.Bottom * Core.TileSize) / 2;
			optionsWindow.Y += Window.HelpTextSize / 2;
			Open(optionsMenu);
		}

		public void OpenCredits() {
			// Credits replace the whole mode through the container rather than pushing a menu onto
			// this stack.
			Core.Container.ChangeMode(new Credits(Core.Container, false));
		}
		
		public void OpenKbPreset() {
			kbPresetWindow.Reset();
			kbPresetMenu.Reset();
			Rectangle rect = kbPresetWindow.CalculateWindowRect();
			kbPresetWindow.X = (Core.ScreenWidth - rect.Right  * Core.TileSize) / 2;
			kbPresetWindow.Y = (Core.ScreenHeight - rect.Bottom * Core.TileSize) / 2;
			kbPresetWindow.Y += Window.HelpTextSize / 2;
			Open(kbPresetMenu);
		}
		
		/// <summary>
		/// True only while the main list is the current menu.
		/// </summary>
		public bool IsMainMenu { get { return (Current == mainMenu); } }
	}
}
