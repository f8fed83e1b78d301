/*
 * Runs the pause menu shown during play. It offers a root list of actions, or a shorter list
 * without the restart and exit choices, plus one sub-menu per window (inventory, options,
 * playstyle, shop, arcade, debug). Each Open method resets its window, centres it from its tile
 * rectangle and pushes its menu with Open. Windows get Cancel as their close callback, and options
 * and debug also get Open so they can push further menus onto this stack. Room restart and
 * minigame start act only when the current mode is Game. Both exits clear pending inventory items
 * before handing control to the container.
 */
using Franca;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Sprites;

namespace RalsaFen.GUI {
	public class IngameMenu : MenuStack {
		static IngameMenu _instance;
		/// <summary>
		/// Created on first read and shared afterwards; the constructor is public too, so separate
		/// instances can still be made.
		/// </summary>
		public static IngameMenu Instance {
			get {
				if (_instance == null)
					_instance = new IngameMenu();
				return _instance;
			}
		}
		
		#region Menu description texts
		[Localizable(false, "In level menu option to restart the current room (but not the entire level)")]
		public static string RestartRoomText    = "Restart current room";
		[Localizable(false, "In level menu option to exit level and return to overworld")]
		public static string ExitOverworldText  = "Exit to overworld";
		[Localizable(false, "In level menu option to change playstyle (difficulty) settings")]
		public static string ChangeDifficultyText = "Change playstyle";
		[Localizable(false, "In level menu option to open options menu")]
		public static string OptionsText        = "Options";
		[Localizable(false, "In level menu option to save progress and exit to titlescreen")]
		public static string SaveExitText       = "Save and exit to title";
		#endregion
		// Root menu
		private Menu rootMenu;
		private Menu noExitMenu;
		
		InventoryWindow inventory;
		Menu inventoryMenu;

		OptionsWindow optionsWindow;
		Menu optionsMenu;
		
		DifficultyWindow difficultyWindow;
		Menu difficultyMenu;
		
		ShopWindow shop;
		Menu shopMenu;
		
		ArcadeWindow arcade;
		Menu arcadeMenu;
		
		DebugWindow debugWindow;
		Menu debugMenu;
		
		public IngameMenu() {
			// Root menu
			rootMenu = new Menu(
				new MenuOption(() => RestartRoomText, 240, 0, HAlign.Center, RestartRoom),
				new MenuOption(() => ExitOverworldText, 240, 0, HAlign.Center, ExitToOverworld),
				new MenuOption(() => ChangeDifficultyText, 240, 0, HAlign.Center, OpenDifficulty),
				new MenuOption(() => OptionsText, 240, 0, HAlign.Center, OpenOptions),
				new MenuOption(() => SaveExitText, 240, 0, HAlign.Center, ExitToTitle)
			) {
				OnRender = WindowRect.RenderRootWindow
			};
			// Used when OpenRootMenu is given canExit false, and keeps only the playstyle and
			// options entries.
			noExitMenu = new Menu(
				new MenuOption(() => ChangeDifficultyText, 240, 0, HAlign.Center, OpenDifficulty),
				new MenuOption(() => OptionsText, 240, 0, HAlign.Center, OpenOptions))
			{
				OnRender = WindowRect.RenderRootWindow
			};
			
			{
				// Vertically centres the stacked options: the start Y is half the height left over
				// after one line space per option. For example, a 270-pixel screen with a 16-pixel
				// line space and five options starts at (270 - 80) / 2 = 95, then 111, 127 and so
				// on.
				int optionY = (Core.ScreenHeight - rootMenu.Options.Count * Core.MainFontLinespace) / 2;
				for (int i = 0; i < rootMenu.Options.Count; i++) {
					// Only Y is replaced; X keeps the value given when the option was built.
					rootMenu.Options[i].Location = new Point(rootMenu.Options[i].Location.X, optionY);
					optionY += Core.MainFontLinespace;
				}
			}
			{
				int optionY = (Core.ScreenHeight - noExitMenu.Options.Count * Core.MainFontLinespace) / 2;
				for (int i = 0; i < noExitMenu.Options.Count; i++) {
					noExitMenu.Options[i].Location = new Point(noExitMenu.Options[i].Location.X, optionY);
					optionY += Core.MainFontLinespace;
				}
			}
			// Inventory
			inventory = new InventoryWindow(Cancel);
			inventoryMenu = new Menu(inventory);
			// Options
			optionsWindow = new OptionsWindow(Cancel, Open);
			optionsMenu = new Menu(optionsWindow);
			// Change Playstyle (Difficulty)
			difficultyWindow = new DifficultyWindow(Cancel, null);
			difficultyMenu = new Menu(difficultyWindow);
			// Shop ("Sell" window)
			shop = new ShopWindow();
			shopMenu = new Menu(shop);
			// Arcade
			arcade = new ArcadeWindow(Cancel, StartMinigame);
			arcadeMenu = new Menu(arcade);
			// Debug window
			debugWindow = new DebugWindow(Cancel, Open);
			debugMenu = new Menu(debugWindow);
		}
		
		/// <summary>
		/// Does nothing outside Game mode.
		/// </summary>
		void StartMinigame(ArcadeRectMain.CursorPos type) {
			if (Core.CurrentMode is Game)
				((Game)Core.CurrentMode).StartMinigame(type);
		}
		
		/// <summary>
		/// Each level of the game state is checked, so this is a no-op before any inventory exists.
		/// </summary>
		void RemovePendingItems() {
			if (Core.GameState == null || Core.GameState.ActiveState == null || Core.GameState.Inventory == null)
				return;
			Core.GameState.Inventory.RemovePendingItems();
		}
		
		public void RestartRoom(GameInput e) {
			if (!(Core.CurrentMode is Game))
				return;
			((Game)Core.CurrentMode).RestartRoom();
		}
		
		/// <summary>
		/// Pending items are cleared first, then the container saves and returns to the title.
		/// </summary>
		public void ExitToTitle(GameInput e) {
			RemovePendingItems();
			Core.Container.SaveAndExitToTitle(true);
		}
		
		public void ExitToOverworld(GameInput e) {
			RemovePendingItems();
			Core.Container.EnterOverworld(null, false, false);
		}
		
		#region Menu navigation
		
		/// <summary>
		/// Clears the base stack, then every menu and window this class owns, so the next open
		/// starts from a fresh selection.
		/// </summary>
		public override void Reset() {
			base.Reset();
			rootMenu.Reset();
			noExitMenu.Reset();
			inventory.Reset();
			optionsWindow.Reset();
			optionsMenu.Reset();
			difficultyWindow.Reset();
			difficultyMenu.Reset();
			shop.Reset();
			arcade.Reset();
			debugWindow.Reset();
			debugMenu.Reset();
		}

		/// <summary>
		/// Public overload for callers that have no input event; it passes a default GameInput.
		/// </summary>
		public void OpenDifficulty() {
			OpenDifficulty(default(GameInput));
		}

		void OpenDifficulty(GameInput e) {
			difficultyWindow.Reset();
			difficultyMenu.Reset();
			difficultyWindow.SelectDifficultyFromGameState();
			// The rectangle is measured in tiles, so Right and Bottom are scaled by TileSize
			// before centring. Y is then pushed down by half the help text height to leave room
			// for the help line above the window.
			Rectangle rect = difficultyWindow.CalculateWindowRect();
			difficultyWindow.X = (Core.ScreenWidth - rect.Right  * Core.TileSize) / 2;
			difficultyWindow.Y = (Core.ScreenHeight - rect.Bottom * Core.TileSize) / 2;
			difficultyWindow.Y += Window.HelpTextSize / 2;
			Open(difficultyMenu);
		}
		
		public void OpenOptions() {
			OpenOptions(default(GameInput));
		}

		void OpenOptions(GameInput e) {
			optionsWindow.Reset();
			optionsMenu.Reset();
			Rectangle rect = optionsWindow.CalculateWindowRect();
			optionsWindow.X = (Core.ScreenWidth - rect.Right  * Core.TileSize) / 2;
			optionsWindow.Y = (Core.ScreenHeight - rect.Bottom * Core.TileSize) / 2;
			optionsWindow.Y += Window.HelpTextSize / 2;
			Open(optionsMenu);
		}
		
		/// <summary>
		/// canExit chooses between the full root list and the reduced one.
		/// </summary>
		public void OpenRootMenu(bool canExit) {
			Menu.PlayAcceptSound();
			Open(canExit ? rootMenu : noExitMenu);
		}
		
		public void OpenInventory(Vector2? playerScreenPos) {
			Menu.PlayAcceptSound();
			Rectangle rect = inventory.CalculateWindowRect();
			inventory.X = (Core.ScreenWidth - rect.Right  * Core.TileSize) / 2;
			// With no player position, the window is centred. If the player is above Y 151, the
			// window goes into a 135-pixel band starting at 151, aligned to its end. Otherwise it
			// goes into the band starting at 16, aligned to its start, so it sits away from the
			// player.
			if (!playerScreenPos.HasValue) {
				inventory.Y = (Core.ScreenHeight - rect.Bottom * Core.TileSize) / 2;
			} else if (playerScreenPos.Value.Y < 151) {
				inventory.Y = 151 + (int)Calc.Center(135, rect.Height * Core.TileSize, CenterOptions.Finish);
			} else {
				inventory.Y = 16 + (int)Calc.Center(135, rect.Height * Core.TileSize, CenterOptions.Start);
			}
			Open(inventoryMenu);
		}
		
		public void OpenShop() {
			// Centred horizontally on the dialog box width and placed just below a box whose top
			// is at 24.
			shop.Position = new Point((Core.ScreenWidth - DialogBox.BackgroundSize.Width) / 2, 24 + DialogBox.BackgroundSize.Height);
			shopMenu.ChildWindow.Reset();
			Open(shopMenu);
			// Music
			Audio.PushMusic(AssetType.MusShop, true, MusicTag.Shop);
			// Dialog
			Audio.PlayVoiceOver(Assets.VO.MakeFilePath("merchant-022"));
		}
		
		public void OpenArcade() {
			arcade.Reset();
			arcadeMenu.Reset();
			Rectangle rect = arcade.CalculateWindowRect();
			arcade.X = (Core.ScreenWidth - rect.Right  * Core.TileSize) / 2;
			arcade.Y = (Core.ScreenHeight - rect.Bottom * Core.TileSize) / 2 + 12; // account for arcade title
			arcade.Y += Window.HelpTextSize / 2;
			Open(arcadeMenu);
		}
		
		public void OpenDebugWindow() {
			debugWindow.Reset();
			debugMenu.Reset();
			Rectangle rect = debugWindow.CalculateWindowRect();
			debugWindow.X = (Core.ScreenWidth - rect.Right  * Core.TileSize) / 2;
			debugWindow.Y = (Core.ScreenHeight - rect.Bottom * Core.TileSize) / 2;
			debugWindow.Y += Window.HelpTextSize / 2;
			Open(debugMenu);
		}
		
		/// <summary>
		/// True only while the shop menu is the current menu on the stack.
		/// </summary>
		public bool IsShopOpen { get { return (Current == shopMenu); } }
		
		#endregion
	}
}
