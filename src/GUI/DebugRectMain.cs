/*
 * Builds a scrolling in-game debug menu whose rows either change game state directly (player swap,
 * flags, coins, items, ability unlocks) or open secondary list menus for warping, jumping to
 * scenes, toggling flags and unsuppressing cutscenes. The row order comes from the CursorPos enum,
 * and three things must stay in step with it: allDebug for selection, renderActions for drawing
 * and the switch in Accept for behaviour. Secondary menus are ScrollableListWindow instances
 * wrapped in a Menu, reset, centred on screen and handed to the Open delegate supplied at
 * construction. Scroll position lives in one ScrollableWindowState that Move updates and Render
 * and the cursor property read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Franca;
using RalsaFen.Entities;
using RalsaFen.Maps;
using RalsaFen.Scenes;
using RalsaFen.Sprites;

namespace RalsaFen.GUI
{
    /// <summary>
    /// A single fixed-size window of WindowWidth by WindowHeight tiles at the origin; the host is
    /// expected to call Move and Accept for input and Render each frame.
    /// </summary>
    public class DebugRectMain : WindowRect
    {
        #region Constants

        /// <summary>
        /// Source list for the flags menu; as a HashSet, a name written twice is stored once, so
        /// each flag appears once in that menu. The static constructor adds more names at type
        /// initialisation.
        /// </summary>
        public static HashSet<string> DetectedFlags = new HashSet<string>
        {
            "World2 Cat Shop Tutorial Seen",
            "Oni final fight active",
            "Yuzu to Elemental Prison",
            "Yuzu to Elemental Prison (Done)",
            "Kiri to Elemental Prison",
            "Kiri to Elemental Prison (Done)",
            "World2 Cat Shop Tutorial Seen",
            "BeetleDashUnlocked",
            "KappaQuestUnlocked",
            "BarkanoidUnlocked",
            "TenguThumpUnlocked",
            "MagmaMarathonUnlocked",
            "bonus realm now available",
            "bonus realm effect done",
            "Not the haunted manor convo done",
            "Obtained Kyo's letter",
            "Delivered Kyo's letter",
            "Yuzu seeking Kyo for samurai",
            "Yuzu talked to Elder about Kyo",
        };

        /// <summary>
        /// Rows listed here get ToggleHelp in Render; it starts empty and nothing in this class
        /// adds to it.
        /// </summary>
        static List<DebugRectMain.CursorPos> toggleOptions = new List<DebugRectMain.CursorPos>();
        /// <summary>
        /// Rows listed here get RebindHelp in Render; as written it holds every CursorPos value.
        /// </summary>
        static List<DebugRectMain.CursorPos> openOptions = new List<DebugRectMain.CursorPos>
        {
            DebugRectMain.CursorPos.DialogTester,
            DebugRectMain.CursorPos.SwapPlayerCharacter,
            DebugRectMain.CursorPos.UnlockKiriMoves,
            DebugRectMain.CursorPos.UnlockArcadeGames,
            DebugRectMain.CursorPos.UnlockYamamotoDialog,
            DebugRectMain.CursorPos.EnableCatMerchant,
            DebugRectMain.CursorPos.GetMoney,
            DebugRectMain.CursorPos.GetItems,
            DebugRectMain.CursorPos.WarpToLocation,
            DebugRectMain.CursorPos.SkipToScene,
            DebugRectMain.CursorPos.Flags,
            DebugRectMain.CursorPos.UnsuppressScene,
        };

        /// <summary>
        /// Declaration order is row order: allDebug sorts by the int value, so DialogTester is row
        /// 0 and UnsuppressScene is row 11, and renderActions and Accept must follow the same
        /// order.
        /// </summary>
        private enum CursorPos
        {
            DialogTester,
            SwapPlayerCharacter,
            UnlockKiriMoves,
            UnlockArcadeGames,
            UnlockYamamotoDialog,
            EnableCatMerchant,
            GetMoney,
            GetItems,
            WarpToLocation,
            SkipToScene,
            Flags,
            UnsuppressScene,
        }

        /// <summary>
        /// Labels for the warp menu, paired by index with warpActions; both lists hold 31 entries,
        /// and adding to one without the other misaligns every later row.
        /// </summary>
        static List<string> warpOptions = new List<string>
        {
            "Village",
            "Spirit realm",
            "Haunted manor",
            "Arcade",
            "Elder's house",
            "Not the haunted manor",
            "Goblin house",
            "World 1",
            "World 2",
            "World 3",
            "World 4",
            "World 5",
            "World 6" ,
            "World 7",
            "Kiri cave",
            "Kiri tutorial 1",
            "Kiri tutorial 2",
            "Kiri tutorial 3",
            "Kiri tutorial 4",
            "Kiri tutorial 5",
            "World 2 merchant 1",
            "World 2 merchant 2",
            "World 2 merchant 3",
            "World 3 merchant 1",
            "World 3 merchant 2",
            "World 4 merchant 1",
            "World 4 merchant 2" ,
            "World 5 merchant 1",
            "World 5 merchant 2",
            "World 6 merchant 1",
            "World 6 merchant 2",
        };

        /// <summary>
        /// Each entry runs the warp for the same index in warpOptions, so "Haunted manor" enters
        /// the "castle" level and "World 7" runs AdvanceToBonusRealm.
        /// </summary>
        static List<Action> warpActions = new List<Action>
        {
            () => Core.Container.EnterLevel("village", OverworldState.VillageLevelIndex, false),
            () =>
            {
                // Overworld warps first run an Advance step's Finish so GameState.CurrentOverworld
                // points at the target, then build a fresh OverworldMode on it; swapping the two
                // calls would open the old overworld.
                new AdvanceToPortalRealm(-1).Finish();
                Core.Container.ChangeMode(new OverworldMode(Core.Container, Core.GameState.CurrentOverworld, true));
            },
            () => Core.Container.EnterLevel("castle", -32768, false),
            () => Core.Container.EnterLevel("arcade", -32768, false),
            () => Core.Container.EnterLevel("eldershouse", -32768, false),
            () => Core.Container.EnterLevel("notthemanor", -32768, false),
            () => Core.Container.EnterLevel("goblinhouse", -1, false),
            () =>
            {
                new AdvanceToWorld1().Finish();
                Core.Container.ChangeMode(new OverworldMode(Core.Container, Core.GameState.CurrentOverworld, true));
            },
            () =>
            {
                new AdvanceToWorld2().Finish();
                Core.Container.ChangeMode(new OverworldMode(Core.Container, Core.GameState.CurrentOverworld, true));
            },
            () =>
            {
                new AdvanceToWorld3().Finish();
                Core.Container.ChangeMode(new OverworldMode(Core.Container, Core.GameState.CurrentOverworld, true));
            },
            () =>
            {
                new AdvanceToWorld4().Finish();
                Core.Container.ChangeMode(new OverworldMode(Core.Container, Core.GameState.CurrentOverworld, true));
            },
            () =>
            {
                new AdvanceToWorld5().Finish();
                Core.Container.ChangeMode(new OverworldMode(Core.Container, Core.GameState.CurrentOverworld, true));
            },
            () =>
            {
                new AdvanceToWorld6().Finish();
                Core.Container.ChangeMode(new OverworldMode(Core.Container, Core.GameState.CurrentOverworld, true));
            },
            () =>
            {
                new AdvanceToBonusRealm().Finish();
                Core.Container.ChangeMode(new OverworldMode(Core.Container, Core.GameState.CurrentOverworld, true));
            },
            () => Core.Container.EnterLevel("kiri-cave", -1, false),
            () => Core.Container.EnterLevel("t-k1", -1, false),
            () => Core.Container.EnterLevel("t-k2", -1, false),
            () => Core.Container.EnterLevel("t-k3", -1, false),
            () => Core.Container.EnterLevel("t-k4", -1, false),
            () => Core.Container.EnterLevel("t-k5", -1, false),
            () => Core.Container.EnterLevel("2-m1", -1, false),
            () => Core.Container.EnterLevel("2-m2", -1, false),
            () => Core.Container.EnterLevel("2-m3", -1, false),
            () => Core.Container.EnterLevel("3-m1", -1, false),
            () => Core.Container.EnterLevel("3-m2", -1, false),
            () => Core.Container.EnterLevel("4-m1", -1, false),
            () => Core.Container.EnterLevel("4-m2", -1, false),
            () => Core.Container.EnterLevel("5-m1", -1, false),
            () => Core.Container.EnterLevel("5-m2", -1, false),
            () => Core.Container.EnterLevel("6-m1", -1, false),
            () => Core.Container.EnterLevel("6-m2", -1, false),
        };

        /// <summary>
        /// Enum values sorted by their int value so that an index into this array is the row number
        /// shown on screen and held in scroll.Selected.
        /// </summary>
        private static CursorPos[] allDebug = Enumerable.ToArray(
            Franca.EnumHelper.GetValues<CursorPos>().OrderBy(
                v => (int)v
            )
        );

        public const int WindowWidth = 18;
        public const int WindowHeight = 13;
        /// <summary>
        /// With 12 enum rows and 12 visible rows, every row fits and the list does not scroll
        /// unless rows are added.
        /// </summary>
        public const int VisibleRows = 12;
        #endregion

        #region Members

        /// <summary>
        /// Shared cursor state: Move updates it by ref, the cursor property reads Selected, and
        /// Render reads View for the first drawn row and Relative for the cursor's screen row.
        /// </summary>
        ScrollableWindowState scroll;

        /// <summary>
        /// Receives each secondary Menu to show; every Open*Menu method skips the call when this is
        /// null.
        /// </summary>
        public GuiOpenDelegate Open;

        ScrollableListWindow warpWindow;
        Menu warpMenu;

        ScrollableListWindow sceneWindow;
        Menu sceneMenu;

        /// <summary>
        /// Built lazily on the first OpenSceneMenu and kept for the lifetime of this object, so
        /// scenes are scanned only once.
        /// </summary>
        List<string> sceneOptions;
        List<Action> sceneActions;
        #endregion

        /// <summary>
        /// Runs once before first use of the type, so the flags menu also lists each player's
        /// met-merchant flag and every flag reported by AnnounceNewArcadeGames.
        /// </summary>
        static DebugRectMain()
        {
            foreach (PlayerType player in PlayerTypeExtensions.EnumValues)
            {
                DetectedFlags.Add(CatMerchant.GetMetMerchantFlag(player));
            }

            foreach (string flag in AnnounceNewArcadeGames.GetAllFlags())
            {
                DetectedFlags.Add(flag);
            }
        }

        /// <summary>
        /// The warp window and menu are built here because their lists are static, while the scene
        /// window waits for OpenSceneMenu.
        /// </summary>
        public DebugRectMain(GuiCloseDelegate close, GuiOpenDelegate open)
            : base(0, 0, WindowWidth, WindowHeight)
        {
            this.Open = open;

            this.warpWindow = new ScrollableListWindow(15, WindowHeight, warpOptions, warpActions, null);
            this.warpMenu = new Menu(warpWindow);
        }

        /// <summary>
        /// The scene window and menu stay null until OpenSceneMenu first runs, hence the null
        /// checks before resetting them.
        /// </summary>
        public override void Reset()
        {
            warpWindow.Reset();
            warpMenu.Reset();

            if (sceneWindow != null)
            {
                sceneWindow.Reset();
            }
            if (sceneMenu != null)
            {
                sceneMenu.Reset();
            }
        }

        /// <summary>
        /// Acts on the highlighted row, then plays the accept sound for every row, including those
        /// that only open another menu.
        /// </summary>
        public void Accept(GameInput e)
        {
            switch (this.cursor)
            {
                case CursorPos.DialogTester:
                    this.OpenDialogTester();
                    break;
                case CursorPos.SwapPlayerCharacter:
                    PlayerType activePlayer = Core.GetActivePlayer();
                    // Kiri becomes Yuzu and any other player becomes Kiri.
                    PlayerType otherPlayer = activePlayer == PlayerType.Kiri ? PlayerType.Yuzu : PlayerType.Kiri;
                    Core.GameState.SwapPlayer(otherPlayer);
                    // The current mode is cleared before a new overworld is started, so the
                    // swapped player appears in a fresh OverworldMode rather than in the scene
                    // that was open.
                    Core.Container.ClearMode();
                    Core.Container.ChangeMode(new OverworldMode(Core.Container, Core.GameState.CurrentOverworld, true));
                    break;
                case CursorPos.UnlockKiriMoves:
                    Core.GameState.UnlockKiriMoves();
                    break;
                case CursorPos.UnlockArcadeGames:
                    Core.GameState.Flags.Add("HauntedHeistUnlocked");
                    Core.GameState.Flags.Add("BeetleDashUnlocked");
                    Core.GameState.Flags.Add("KappaQuestUnlocked");
                    Core.GameState.Flags.Add("BarkanoidUnlocked");
                    Core.GameState.Flags.Add("TenguThumpUnlocked");
                    Core.GameState.Flags.Add("MagmaMarathonUnlocked");
                    break;
                case CursorPos.UnlockYamamotoDialog:
                    Core.GameState.Flags.Add("SamuraiChatEarth");
                    Core.GameState.Flags.Add("SamuraiChatWater");
                    Core.GameState.Flags.Add("SamuraiChatIce");
                    Core.GameState.Flags.Add("SamuraiChatAir");
                    Core.GameState.Flags.Add("SamuraiChatFire");
                    break;
                case CursorPos.EnableCatMerchant:
                    // Adds the same met-merchant flags that the static constructor registered, one
                    // per PlayerType value.
                    foreach (PlayerType player in PlayerTypeExtensions.EnumValues)
                    {
                        Core.GameState.Flags.Add(CatMerchant.GetMetMerchantFlag(player));
                    }
                    break;
                case CursorPos.GetMoney:
                    // Adds 1000 coins per press.
                    Core.GameState.Coins += 1000;
                    break;
                case CursorPos.GetItems:
                    {
                        // Uses the active player's shop list; a player with no entry gets nothing
                        // from the loop, and shop items without ItemProps are skipped because they
                        // have no inventory type to add.
                        PlayerType player = Core.GetActivePlayer();
                        List<ShopItem> playerItems;
                        if (InventoryItemsExtensions.ShopItemsByPlayer.TryGetValue(player, out playerItems))
                        {
                            foreach (var item in playerItems)
                            {
                                if (item.ItemProps != null)
                                {
                                    Core.GameState.Inventory.Add(item.ItemProps.Type);
                                }
                            }
                        }
                        // Kiri also gets ScarfPowerUp, whether or not a shop list was found.
                        if (player == PlayerType.Kiri)
                        {
                            Core.GameState.Inventory.Add(InventoryItems.ScarfPowerUp);
                        }
                    }
                    break;
                case CursorPos.WarpToLocation:
                    this.OpenWarpMenu();
                    break;
                case CursorPos.SkipToScene:
                    this.OpenSceneMenu();
                    break;
                case CursorPos.Flags:
                    this.OpenFlagsMenu();
                    break;
                case CursorPos.UnsuppressScene:
                    this.OpenUnsuppressMenu();
                    break;
            }

            Menu.PlayAcceptSound();
        }

        /// <summary>
        /// Called by Move for left and right input.
        /// </summary>
        public void ChangeOption(int inc)
        {
        }

        /// <summary>
        /// None returns with no sound, left and right return after ChangeOption with no move sound,
        /// and up and down move the cursor within DebugCount rows and a 12-row view before the move
        /// sound plays.
        /// </summary>
        public void Move(InputDirection dir, GameInput e)
        {
            if (dir == InputDirection.None)
            {
                return;
            }
            else if (dir == InputDirection.Left || dir == InputDirection.Right)
            {
                this.ChangeOption(dir == InputDirection.Left ? -1 : 1);
                return;
            }
            else if (dir == InputDirection.Up || dir == InputDirection.Down)
            {
                ScrollableWindow.MoveCursor(ref scroll, DebugCount, VisibleRows, dir);
            }
            Menu.PlayMoveSound();
        }

        public void OpenDialogTester()
        {
            // The tester is told whether it was opened from gameplay, that is from a Game or
            // OverworldMode, as opposed to any other current mode.
            bool fromGame = (Core.CurrentMode is Game || Core.CurrentMode is OverworldMode);
            Core.Container.ChangeMode(new DialogTester(Core.Container, Scene.GetAllScenes(), fromGame));
        }

        public void OpenWarpMenu()
        {
            // Both are reset so the warp list opens at its top on every visit.
            warpWindow.Reset();
            warpMenu.Reset();

            // Centres the window using its tile extent: for example, a 320-pixel screen, a Right
            // of 15 tiles and 8-pixel tiles give X = (320 - 120) / 2 = 100. Y is then moved down
            // by half the help-text height so the help text below fits.
            Rectangle rect = warpWindow.CalculateWindowRect();
            warpWindow.X = (Core.ScreenWidth - (rect.Right * Core.TileSize)) / 2;
            warpWindow.Y = (Core.ScreenHeight - (rect.Bottom * Core.TileSize)) / 2;
            warpWindow.Y += Window.HelpTextSize / 2;
            if (Open != null)
            {
                Open(warpMenu);
            }
        }

        /// <summary>
        /// Adds one label and one action at matching indices; with a player the label reads like
        /// "[Kiri] SceneName", otherwise just the scene's type name.
        /// </summary>
        void AddScene(Scene scene, Map map, PlayerType? player = null)
        {
            string description = player != null ? string.Format("[{0}] {1}", player, scene.GetType().Name) : scene.GetType().Name;
            sceneOptions.Add(description);
            sceneActions.Add(() =>
            {
                // The player is swapped only when a specific one is needed and differs from the
                // active one.
                if (player != null && Core.GetActivePlayer() != player)
                {
                    Core.GameState.SwapPlayer(player.Value);
                }
                // Starts a Game on the scene's map at a default PointF, with a scene made again
                // through Scene.FromName of the type name rather than with the instance that was
                // listed.
                Core.Container.ChangeMode(new Game(Core.Container, map, new Franca.PointF(), Scene.FromName(scene.GetType().Name), false));
            });
        }

        public void OpenUnsuppressMenu()
        {
            // Rebuilt on every call, so the list shows the cutscenes suppressed at the moment the
            // menu opens.
            var suppressedCutscenes = Core.GameState.GetSuppressedCutscenesCopy();

            var suppressedCutsceneActions = new List<Action>();
            foreach (var cutsceneName in suppressedCutscenes)
            {
                // Each action captures its own cutsceneName, so the chosen row unsuppresses
                // exactly that cutscene.
                suppressedCutsceneActions.Add(() => Core.GameState.UnsuppressCutscene(cutsceneName));
            }

            var unsuppressMenuWindow = new ScrollableListWindow(
                WindowWidth + 11,
                WindowHeight + 2,
                suppressedCutscenes,
                suppressedCutsceneActions,
                (i, s) => Core.GameState.IsSuppressedCutsceneQualified(s) ? "" : "DEL");
            var unsuppressMenu = new Menu(unsuppressMenuWindow);
            unsuppressMenuWindow.Reset();
            unsuppressMenu.Reset();

            var rect = unsuppressMenuWindow.CalculateWindowRect();
            unsuppressMenuWindow.X = (Core.ScreenWidth - (rect.Right * Core.TileSize)) / 2;
            unsuppressMenuWindow.Y = (Core.ScreenHeight - (rect.Bottom * Core.TileSize)) / 2;
            unsuppressMenuWindow.Y += Window.HelpTextSize / 2;
            if (Open != null)
            {
                Open(unsuppressMenu);
            }
        }

        public void OpenFlagsMenu()
        {
            var flags = new List<string>();
            // The set is copied into a list and sorted so rows appear alphabetically, in the
            // default string order.
            DetectedFlags.AddTo(flags);
            flags.Sort();

            var flagActions = new List<Action>();
            foreach (var flagName in flags)
            {
                // Each action toggles one flag: it is removed if set and added if not.
                flagActions.Add(() =>
                {
                    if (Core.GameState.HasFlag(flagName))
                    {
                        Core.GameState.Flags.Remove(flagName);
                    }
                    else
                    {
                        Core.GameState.Flags.Add(flagName);
                    }
                });
            }
            
            var flagsMenuWindow = new ScrollableListWindow(WindowWidth + 6, WindowHeight + 2, flags, flagActions, 
                (i, f) => Core.GameState.HasFlag(f) ? "Set" : "");
            var flagsMenu = new Menu(flagsMenuWindow);
            flagsMenuWindow.Reset();
            flagsMenu.Reset();

            var rect = flagsMenuWindow.CalculateWindowRect();
            flagsMenuWindow.X = (Core.ScreenWidth - (rect.Right * Core.TileSize)) / 2;
            flagsMenuWindow.Y = (Core.ScreenHeight - (rect.Bottom * Core.TileSize)) / 2;
            flagsMenuWindow.Y += Window.HelpTextSize / 2;
            if (Open != null)
            {
                Open(flagsMenu);
            }
        }

        public void OpenSceneMenu()
        {
            // Scans scenes once; a scene is listed only when it is non-null, has a map file and
            // that map loads.
            if (sceneOptions == null)
            {
                this.sceneOptions = new List<string>();
                this.sceneActions = new List<Action>();

                List<Scene> allScenes = Scene.GetAllScenes();
                for (int i = 0; i < allScenes.Count; ++i)
                {
                    Scene scene = allScenes[i];
                    if (scene != null)
                    {
                        if (!scene.MapFile.IsNullOrEmpty())
                        {
                            Map map = Assets.GetMap(scene.MapFile);
                            if (map != null)
                            {
                                // A required player gives one row, a list of possible players
                                // gives one row per player, and neither gives one row that leaves
                                // the active player unchanged.
                                if (scene.RequiredPlayer != null)
                                {
                                    // player has exactly one valid option
                                    this.AddScene(scene, map, scene.RequiredPlayer);
                                }
                                else if (scene.PossiblePlayers != null)
                                {
                                    // player has multiple valid options
                                    foreach (PlayerType possiblePlayer in scene.PossiblePlayers)
                                    {
                                        this.AddScene(scene, map, possiblePlayer);
                                    }
                                }
                                else
                                {
                                    this.AddScene(scene, map);
                                }
                            }
                        }
                    }
                }
            }

            // The window and menu are created once, over the cached lists, and reset on every open
            // so the list starts at the top.
            if (sceneWindow == null)
            {
                this.sceneWindow = new ScrollableListWindow(WindowWidth + 11, WindowHeight + 2, sceneOptions, sceneActions, null);
                this.sceneMenu = new Menu(sceneWindow);
            }
            sceneWindow.Reset();
            sceneMenu.Reset();

            Rectangle rect = sceneWindow.CalculateWindowRect();
            sceneWindow.X = (Core.ScreenWidth - (rect.Right * Core.TileSize)) / 2;
            sceneWindow.Y = (Core.ScreenHeight - (rect.Bottom * Core.TileSize)) / 2;
            sceneWindow.Y += Window.HelpTextSize / 2;
            if (Open != null)
            {
                Open(sceneMenu);
            }
        }

        /// <summary>
        /// Draws the label left-aligned at optionLeft and the value right-aligned so it ends at
        /// optionRight, both one pixel above optY.
        /// </summary>
        private Point RenderTextOption(SpriteBatch batch, string text, string value, 
            int optionLeft, int optionRight, int optY
        )
        {
            // Right-alignment: the value's measured width is subtracted from the right edge, so a
            // 30-pixel value with optionRight 272 starts at x = 242.
            int optX = Calc.Floor(optionRight - MainFont.Measure(value).Width);
            MainFont.Draw(text, new Vector2(optionLeft, optY - 1), Core.Colors.TextColor, Core.Colors.TextStroke);
            MainFont.Draw(value, new Vector2(optX, optY - 1), Core.Colors.TextColor, Core.Colors.TextStroke);
            return new Point(optionLeft, optY);
        }

        /// <summary>
        /// Scales a fraction to a whole percentage: 0.25 becomes 25 and then "25%".
        /// </summary>
        private string FormatPercent(double value)
        {
            int valueInt = Calc.Round(value * 100.0);
            return StringCache.Format("{0}%", valueInt.ToStringCached());
        }

        /// <summary>
        /// Picks the shared on/off text used by the options menu.
        /// </summary>
        private string FormatOnOff(bool value)
        {
            return value ? OptionsRectMain.OnText : OptionsRectMain.OffText;
        }

        /// <summary>
        /// Row drawers indexed like allDebug; built on the first Render and reused afterwards.
        /// </summary>
        List<Action<int>> renderActions;

        /// <summary>
        /// Draws the window frame, then the rows, cursor, scroll arrows and help text, ending the
        /// batch after the frame and reopening it with BeginPalette before returning.
        /// </summary>
        public override void Render(SpriteBatch batch, int x, int y, Palette pal)
        {
            base.Render(batch, x, y, pal);
            batch.End();

            int lineHeight = Core.TileSize;
            // Centres the 12 rows vertically in the window: with a height of 13 tiles, topY is y
            // plus half a tile.
            int topY = y + ((this.Rect.Height * Core.TileSize) - (VisibleRows * lineHeight)) / 2;
            int centerX = Calc.Floor(x + (Rect.Width * Core.TileSize) / 2);
            // The rows span 112 pixels either side of the window's centre, and optionLeft is also
            // where the cursor is drawn.
            int optionLeft = centerX - 112;
            int optionRight = centerX + 112;

            // Starts one line above topY because the loop adds a line height before each row, so
            // the first row lands at topY.
            int rowY = topY - lineHeight;
            var options = allDebug;
            var optCount = DebugCount;

            // The lambdas capture batch, optionLeft and optionRight from the call that builds
            // them, and later calls reuse those captured values.
            if (renderActions == null)
            {
                renderActions = new List<Action<int>>();
                renderActions.Add(curY =>
                {
                    RenderTextOption(batch, "Dialog tester", "", optionLeft, optionRight, curY);
                });
                renderActions.Add(curY =>
                {
                    RenderTextOption(batch, "Swap player character", "", optionLeft, optionRight, curY);
                });
                renderActions.Add(curY =>
                {
                    RenderTextOption(batch, "Unlock Kiri abilities", "", optionLeft, optionRight, curY);
                });
                renderActions.Add(curY =>
                {
                    RenderTextOption(batch, "Unlock all arcade games", "", optionLeft, optionRight, curY);
                });
                renderActions.Add(curY =>
                {
                    RenderTextOption(batch, "Unlock Yamamoto dialog", "", optionLeft, optionRight, curY);
                });
                renderActions.Add(curY =>
                {
                    RenderTextOption(batch, "Enable Cat Merchant", "", optionLeft, optionRight, curY);
                });
                renderActions.Add(curY =>
                {
                    RenderTextOption(batch, "Get money", "", optionLeft, optionRight, curY);
                });
                renderActions.Add(curY =>
                {
                    RenderTextOption(batch, "Get items", "", optionLeft, optionRight, curY);
                });
                renderActions.Add(curY =>
                {
                    RenderTextOption(batch, "Warp to location", "", optionLeft, optionRight, curY);
                });
                renderActions.Add(curY =>
                {
                    RenderTextOption(batch, "Skip to scene", "", optionLeft, optionRight, curY);
                });
                renderActions.Add(curY =>
                {
                    RenderTextOption(batch, "Set/unset flags", "", optionLeft, optionRight, curY);
                });
                renderActions.Add(curY =>
                {
                    RenderTextOption(batch, "Unsuppress scene", "", optionLeft, optionRight, curY);
                });
            }

            for (int i = 0; i < VisibleRows; ++i)
            {
                // Stops when the next row index, View plus i, passes the last row, so a view near
                // the end draws fewer than 12 rows.
                if (options == null || scroll.View + i >= optCount)
                {
                    break;
                }

                rowY = rowY + lineHeight;
                renderActions[scroll.View + i](rowY);
            }

            int cursorRelY = this.scroll.Relative;
            int cursorX = optionLeft;
            // Relative is the cursor's row within the view, so its Y is counted from topY and not
            // from the list start.
            int cursorY = topY + cursorRelY * lineHeight;
            Menu.DrawCursor(batch, new Vector2(cursorX - 2, cursorY), true);

            ScrollableWindow.DrawScrollIndicators(batch, this.scroll, this,
                x, y, this.DebugCount, VisibleRows);

            // Recovers the window's origin by undoing the Rect offset, for placing the help text.
            int helpLeft = x - (this.Rect.Left * Core.TileSize);
            int helpTop = y - (this.Rect.Top * Core.TileSize);
            // The help text follows the highlighted row: toggleOptions first, then openOptions,
            // otherwise ChangeHelp.
            if (toggleOptions.Contains(this.cursor))
            {
                Window.DrawHelpText(OptionsRectMain.ToggleHelp, helpLeft, helpTop);
            }
            else if (openOptions.Contains(this.cursor))
            {
                Window.DrawHelpText(OptionsRectMain.RebindHelp, helpLeft, helpTop);
            }
            else
            {
                Window.DrawHelpText(OptionsRectMain.ChangeHelp, helpLeft, helpTop);
            }

            batch.BeginPalette();
        }

        /// <summary>
        /// Maps scroll.Selected to a row; an index outside 0 to DebugCount-1 falls back to
        /// DialogTester, so Accept and Render never read allDebug out of range.
        /// </summary>
        private DebugRectMain.CursorPos cursor
        {
            get
            {
                if (scroll.Selected < 0 || scroll.Selected >= DebugCount)
                {
                    return DebugRectMain.CursorPos.DialogTester;
                }
                return allDebug[scroll.Selected];
            }
        }

        /// <summary>
        /// Number of rows: allDebug's length, 12 with the enum as declared, or 0 if allDebug is
        /// null.
        /// </summary>
        public int DebugCount
        {
            get
            {
                if (allDebug == null)
                {
                    return 0;
                }

                return allDebug.Length;
            }
        }
    }
}
