/*
 * Builds every overworld menu once, on first access to Instance, and pushes the chosen one onto
 * the inherited menu stack through Open. There are two root lists, one with the warp options and
 * one without, plus inventory, options, difficulty, merchant tutorial, bonus realm message and
 * debug windows, each wrapped in its own Menu. Every window gets Cancel as a callback, and some
 * also get Open, so it can close itself or push another menu. Most Open methods reset the window
 * and its menu, measure it in tiles, convert that to pixels with TileSize, and centre it on screen
 * before opening it.
 */
using Franca;
using Franca.Localization;

using RalsaFen.Entities;
using RalsaFen.Localization;
using RalsaFen.Scenes;
using RalsaFen.Sprites;

namespace RalsaFen.GUI {
    public class OverworldMenu : MenuStack {

        #region Constructors

        public OverworldMenu() {

            // Full root menu, used when warping is allowed. Every option uses the same fixed width
            // of 240 so the column lines up.
            rootMenu = new Menu(
                new MenuOption(
                    () => WarpVillageText,
                    240, 0, HAlign.Center, this.WarpVillage),
                new MenuOption(
                    () => WarpHubText,
                    240, 0, HAlign.Center, this.WarpPortalRealm),
                new MenuOption(
                    () => ChangeDifficultyText, 
                    240, 0, HAlign.Center, this.OpenDifficulty),
                new MenuOption(
                    () => OptionsText,
                    240, 0, HAlign.Center, this.OpenOptions),
                new MenuOption(
                    () => SaveExitText,
                    240, 0, HAlign.Center, this.ExitToTitle)

            ) { OnRender = WindowRect.RenderRootWindow };

            // Same as rootMenu without the two warp options; OpenRootMenu picks it when canWarp is
            // false.
            warplessRoot = new Menu(
                new MenuOption(
                    () => ChangeDifficultyText,
                    240, 0, HAlign.Center, this.OpenDifficulty),
                new MenuOption(
                    () => OptionsText,
                    240, 0, HAlign.Center, this.OpenOptions),
                new MenuOption(
                    () => SaveExitText,
                    240, 0, HAlign.Center, this.ExitToTitle)

            ) { OnRender = WindowRect.RenderRootWindow };

            int y;

            // Centres the list vertically. For example, with 5 options, a line space of 20 and a
            // screen height of 240, y starts at (240 - 100) / 2 = 70, so the rows sit at 70, 90,
            // 110, 130 and 150.
            y = (Core.ScreenHeight - rootMenu.Options.Count * Core.MainFontLinespace) / 2;

            for (int i = 0; i < rootMenu.Options.Count; i++) {
                // Only Y is replaced; X keeps the value the option was built with.
                rootMenu.Options[i].Location = new Point(
                    rootMenu.Options[i].Location.X, y);
                y += Core.MainFontLinespace;
            }

            // The warpless list has 3 options, so its block is shorter and starts lower than the
            // full list's.
            y = (Core.ScreenHeight - warplessRoot.Options.Count * Core.MainFontLinespace) / 2;

            for (int i = 0; i < warplessRoot.Options.Count; i++) {
                warplessRoot.Options[i].Location = new Point(
                    warplessRoot.Options[i].Location.X, y);
                y += Core.MainFontLinespace;
            }


            // Cancel is handed to each window so that closing it pops back to the previous menu on
            // this stack.
            inventory = new InventoryWindow(Cancel);
            inventoryMenu = new Menu(inventory);

            optionsWindow = new OptionsWindow(Cancel, Open);
            optionsMenu = new Menu(optionsWindow);

            // Unlike the options and debug windows, the difficulty window gets null rather than
            // Open as its second callback.
            difficultyWindow = new DifficultyWindow(Cancel, null);
            difficultyMenu = new Menu(difficultyWindow);

            merchantTutorialWindow = new MerchantTutorialWindow(Cancel);
            merchantTutorialMenu = new Menu(merchantTutorialWindow);

            bonusRealmMsgWindow = new BonusRealmMsgWindow(Cancel);
            bonusRealmMsgMenu = new Menu(bonusRealmMsgWindow);

            debugWindow = new DebugWindow(Cancel, Open);
            debugMenu = new Menu(debugWindow);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Backing field for Instance; it stays null until the first access.
        /// </summary>
        private static OverworldMenu _instance;

        /// <summary>
        /// These texts are public static fields read through lambdas, so the menu options pick up
        /// any later reassignment of a string the next time they read their label.
        /// </summary>
        [Localizable(false, "In overworld map menu option to warp to the village where the shop, arcade, etc are")]
        public static string WarpVillageText = "Warp to village";

        [Localizable(false, "In overworld map menu option to warp to the hub world")]
        public static string WarpHubText = "Warp to spirit realm";

        [Localizable(false, "In overworld menu option to change playstyle (difficulty) settings")]
        public static string ChangeDifficultyText = "Change playstyle";

        [Localizable(false, "In overworld map menu option to open options menu")]
        public static string OptionsText = "Options";

        [Localizable(false, "In overworld map menu option to save progress and exit to titlescreen")]
        public static string SaveExitText = "Save and exit to title";

        private Menu rootMenu;

        private Menu warplessRoot;


        private InventoryWindow inventory;

        private Menu inventoryMenu;


        private OptionsWindow optionsWindow;

        private Menu optionsMenu;


        private DifficultyWindow difficultyWindow;

        private Menu difficultyMenu;


        private MerchantTutorialWindow merchantTutorialWindow;
        private Menu merchantTutorialMenu;

        private BonusRealmMsgWindow bonusRealmMsgWindow;
        private Menu bonusRealmMsgMenu;

        private DebugWindow debugWindow;
        private Menu debugMenu;

        #endregion

        #region Properties

        /// <summary>
        /// The first access runs the constructor, which builds all menus and windows at once.
        /// </summary>
        public static OverworldMenu Instance => 
            _instance ?? (_instance = new OverworldMenu());


        #endregion

        #region Methods

        #region Menu Actions

        /// <summary>
        /// Unlike WarpPortalRealm, this does no check and plays no sound here; it hands the warp
        /// straight to Core.Container.
        /// </summary>
        public void WarpVillage(GameInput e) {
            Core.Container.EnterVillage();
        }

        public void WarpPortalRealm(GameInput e) {
            // The warp object is built before the check so its WorldIndex can be compared with the
            // overworld the player is in now.
            AdvanceToPortalRealm warp = new AdvanceToPortalRealm(-1);

            // With no game state, or when the player is already in the target world, only the
            // error sound plays and nothing else happens.
            if (Core.GameState == null || 
                Core.GameState.CurrentOverworld.WorldIndex == warp.WorldIndex) {
                Audio.PlaySound(AssetType.SfxWrong);
            } else {
                Menu.PlayAcceptSound();
                // Finish is called only after the accept sound has played.
                warp.Finish();
            }
        }

        public void ExitToTitle(GameInput e) {
            Core.Container.SaveAndExitToTitle();
        }

        /// <summary>
        /// Resets the base stack first, then each held menu and window, so the next open starts
        /// from a fresh state.
        /// </summary>
        public override void Reset() {
            base.Reset();
            rootMenu.Reset();
            warplessRoot.Reset();
            inventory.Reset();
            optionsWindow.Reset();
            optionsMenu.Reset();
            difficultyWindow.Reset();
            difficultyMenu.Reset();
            merchantTutorialWindow.Reset();
            merchantTutorialMenu.Reset();
            bonusRealmMsgWindow.Reset();
            bonusRealmMsgMenu.Reset();
            debugWindow.Reset();
            debugMenu.Reset();
        }

        #endregion

        #region Difficulty

        /// <summary>
        /// Public overload with no parameters, so outside callers need no GameInput; the private
        /// overload matches the action signature that MenuOption takes.
        /// </summary>
        public void OpenDifficulty() {
            OpenDifficulty(new GameInput());
        }

        private void OpenDifficulty(GameInput e) {
            // Resetting first and then calling SelectDifficultyFromGameState makes the window open
            // on the current difficulty rather than the last cursor position.
            difficultyWindow.Reset();
            difficultyMenu.Reset();
            difficultyWindow.SelectDifficultyFromGameState();
            Rectangle r = difficultyWindow.CalculateWindowRect();
            // CalculateWindowRect gives tiles, so Right and Bottom are multiplied by TileSize. For
            // example, Right 10 with TileSize 8 on a 320-wide screen gives X = (320 - 80) / 2 =
            // 120.
            difficultyWindow.X = (Core.ScreenWidth - r.Right*Core.TileSize)/2;
            difficultyWindow.Y = (Core.ScreenHeight - r.Bottom*Core.TileSize)/2;
            // Moves the window down by half of Window.HelpTextSize. The options, merchant, bonus
            // realm and debug windows do the same, but the inventory does not.
            difficultyWindow.Y += Window.HelpTextSize / 2;
            Open(difficultyMenu);
        }

        #endregion

        #region Root Menu

        /// <summary>
        /// Plays the accept sound, then opens the full or warpless list depending on canWarp.
        /// </summary>
        public void OpenRootMenu(bool canWarp) {
            Menu.PlayAcceptSound();
            Open(canWarp ? rootMenu : warplessRoot);
        }

        #endregion

        #region Options

        public void OpenOptions() {
            OpenOptions(new GameInput());
        }

        /// <summary>
        /// Same steps as OpenDifficulty, but with no difficulty selection step.
        /// </summary>
        private void OpenOptions(GameInput e) {
            optionsWindow.Reset();
            optionsMenu.Reset();
            Rectangle r = optionsWindow.CalculateWindowRect();
            optionsWindow.X = (Core.ScreenWidth - r.Right * Core.TileSize)/2;
            optionsWindow.Y = (Core.ScreenHeight - r.Bottom * Core.TileSize)/2;
            optionsWindow.Y += Window.HelpTextSize / 2;
            Open(optionsMenu);
        }

        #endregion

        #region Inventory

        /// <summary>
        /// Unlike the other windows, the inventory is not reset here, so it keeps its previous
        /// state. Its position depends on where the player is on screen.
        /// </summary>
        public void OpenInventory(Vector2? playerScreenPos = null) {
            Menu.PlayAcceptSound();
            Rectangle r = inventory.CalculateWindowRect();
            inventory.X = (Core.ScreenWidth / 2) - (r.Right*Core.TileSize)/2;
            // With no player position, the window is simply centred vertically.
            if (!playerScreenPos.HasValue) {
                inventory.Y = (Core.ScreenHeight - (r.Bottom*Core.TileSize))/2;
            } else if (playerScreenPos.Value.Y < Core.ScreenHeight / 2d) {
                inventory.Y = Core.ScreenHeight / 2 + (int) Calc.Center(
                    z1:            Core.ScreenHeight / 2,
                    length:        r.Height * Core.TileSize,
                    centerOptions: CenterOptions.BelowCenter);
            } else {
                // Otherwise, when the player is at or below the middle, the window is centred
                // above the middle. This branch does not add the half-height offset.
                inventory.Y = (int) Calc.Center(
                    z1:            Core.ScreenHeight / 2,
                    length:        r.Height * Core.TileSize,
                    centerOptions: CenterOptions.AboveCenter);
            }
            Open(inventoryMenu);
        }

        #endregion

        #region Shop Merchant

        /// <summary>
        /// Same reset, measure, centre and help-text shift sequence as the options window.
        /// </summary>
        public void OpenShopTutorial() {
            merchantTutorialWindow.Reset();
            merchantTutorialMenu.Reset();
            Rectangle r = merchantTutorialWindow.CalculateWindowRect();
            merchantTutorialWindow.X = (Core.ScreenWidth / 2) - (r.Right*Core.TileSize)/2;
            merchantTutorialWindow.Y = (Core.ScreenHeight - (r.Bottom*Core.TileSize))/2;
            merchantTutorialWindow.Y += Window.HelpTextSize / 2;
            Open(merchantTutorialMenu);
        }

        #endregion

        #region Bonus Realm Message

        /// <summary>
        /// Same sequence as OpenShopTutorial, applied to the bonus realm message window.
        /// </summary>
        public void OpenBonusRealmMessage() {
            bonusRealmMsgWindow.Reset();
            bonusRealmMsgMenu.Reset();
            Rectangle r = bonusRealmMsgWindow.CalculateWindowRect();
            bonusRealmMsgWindow.X = (Core.ScreenWidth / 2) - (r.Right*Core.TileSize)/2;
            bonusRealmMsgWindow.Y = (Core.ScreenHeight - (r.Bottom*Core.TileSize))/2;
            bonusRealmMsgWindow.Y += Window.HelpTextSize / 2;
            Open(bonusRealmMsgMenu);
        }

        #endregion

        #region Debug

        /// <summary>
        /// Same sequence again, applied to the debug window.
        /// </summary>
        public void OpenDebugWindow() {
            debugWindow.Reset();
            debugMenu.Reset();
            Rectangle r = debugWindow.CalculateWindowRect();
            debugWindow.X = (Core.ScreenWidth / 2) - (r.Right*Core.TileSize)/2;
            debugWindow.Y = (Core.ScreenHeight - (r.Bottom*Core.TileSize))/2;
            debugWindow.Y += Window.HelpTextSize / 2;
            Open(debugMenu);
        }

        #endregion
        #endregion


    }

}
