/*
 * Runs the overworld map screen, where the player moves between level nodes and enters levels.
 * Start snaps every map entity onto its overworld node through an OverworldTraversal, marks
 * cleared levels on the tiles, replays one-off map effects, grants pending rewards, restores
 * player state and then saves. Most input handlers first check PlayerControl, then move the
 * player, enter the node under the player, or forward to the shared OverworldMenu. Enemy movement
 * runs as a coroutine that steps each enemy's traversal with one-frame yields and sets
 * enemyTurnsDone once all have stopped. Update steps any TileSwapper, animates entities and enters
 * levels held by entities on the player's node, and Render draws the map, the player window and
 * the on-screen text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Coroutines;
using Franca;
using Franca.Audio;
using Franca.Localization;
using RalsaFen.Entities;
using RalsaFen.GUI;
using RalsaFen.Maps;
using RalsaFen.Particles;
using RalsaFen.Scenes;
using RalsaFen.Sprites;
using RalsaFen.Transitions;

namespace RalsaFen
{
	public class OverworldMode : Mode, IMapProvider, IRenderProvider, IModeWithInventory, IModeWithPlayer, IDebugMenuCapable
	{
		/// <summary>
		/// Render picks EnterText when CanEnter(true) succeeds and SwitchCharText when it does not,
		/// and expands the bracketed macros with StringMacros.ProcessBinds before drawing.
		/// </summary>
		[Localizable(false, "Text between [[ ]] are macros and should be left as is")]
		public static string EnterText = "Go![[ENTERLEVEL]]";
		[Localizable(false, "Shown when the player must swap characters to enter the current level.")]
		public static string SwitchCharText = "Swap![[SWAPCHAR]]";
		/// <summary>
		/// Drawn full-screen only while a season TileSwapper is running, because only the season
		/// effects set tileSwapperText; the looping season sound follows the same condition.
		/// </summary>
		[Localizable(false, "Text that appears on screen as overworld seasons change from one to the next")]
		public static string SeasonsText = "Life carries on, and the seasons change";
		[Localizable(false, "Text that appears on screen to indicate game has been saved")]
		public static string SaveText = "Progress saved";
		/// <summary>
		/// Drawn only when the game state reports inventory items; the menu hint below it uses
		/// MenuHintText or NoWarpMenuHintText depending on CanWarp.
		/// </summary>
		[Localizable(false, "Button hint for opening inventory/menu on overworld")]
		public static string InventoryHintText = "[[OWINVENTORY]] Items";
		[Localizable(false, "Button hint for opening menu which has warping and options on overworld")]
		public static string MenuHintText = "[[OWMENU]] Warp/Menu";
		[Localizable(false, "Button hint for opening menu on overworld before warping is available")]
		public static string NoWarpMenuHintText = "[[OWMENU]] Menu";

		/// <summary>
		/// When the matching character is active on "portal-realm" and the first flag is set,
		/// SetClearedLevels moves the player to node (14, 9) and adds the Done flag, so the move
		/// happens only once.
		/// </summary>
		public const string KiriToElementalPrisonFlag = "Kiri to Elemental Prison";
		public const string KiriToElementalPrisonDoneFlag = "Kiri to Elemental Prison (Done)";

		public const string YuzuToElementalPrisonFlag = "Yuzu to Elemental Prison";
		public const string YuzuToElementalPrisonDoneFlag = "Yuzu to Elemental Prison (Done)";

		/// <summary>
		/// Shared overworld progress: stored node positions, cleared levels and the map instance
		/// taken in the constructor.
		/// </summary>
		private OverworldState overworld;
		private MapInstance map;
		private Player player;
		/// <summary>
		/// The player's own traversal, which drives input movement and level entry; Start also
		/// creates a second traversal for the player inside entityTraversal.
		/// </summary>
		private OverworldTraversal playerTraversal;
		private GameRenderer renderer;
		/// <summary>
		/// Non-null while a map effect is animating; PlayerControl is false meanwhile and Update
		/// calls Swap each frame until it returns false.
		/// </summary>
		private TileSwapper tileSwapper;
		/// <summary>
		/// Set through OnPlayMusic; Update keeps calling PlayMusic until it is true.
		/// </summary>
		private bool playingMusic;
		/// <summary>
		/// Set only by the season effects, so the bonus reveal runs without on-screen text or the
		/// looping sound.
		/// </summary>
		private string tileSwapperText;
		private ISoundInstance tileSwapperSound;

		/// <summary>
		/// True from StartEnemyTurns until Update sees the coroutine done or complete; it blocks
		/// PlayerControl unless a menu is open.
		/// </summary>
		private bool isEnemyTurn;
		private Coroutine<int> enemyTurns;
		/// <summary>
		/// Set by DoEnemyTurns once every enemy has stopped; it lets StartEnemyTurns restart the
		/// coroutine.
		/// </summary>
		private bool enemyTurnsDone;
		/// <summary>
		/// Set by StartEnemyTurns when reusing the coroutine; DoEnemyTurns checks it after each
		/// yield and goes back to the top of its loop.
		/// </summary>
		private bool enemyTurnsReset;
		/// <summary>
		/// Traversal for each map entity; Start fills it for all entities and each enemy pass
		/// rebuilds it to hold only live enemies.
		/// </summary>
		private Dictionary<Entity, OverworldTraversal> entityTraversal;

		/// <summary>
		/// Both are shared Instance objects that Start resets, so their state does not carry over
		/// from an earlier overworld visit.
		/// </summary>
		private OverworldPlayerWindow playerWindow;
		private OverworldMenu menu;

		/// <summary>
		/// Grows by real elapsed time in Render and starts at zero, so the save notice shows for
		/// the first 1.5 seconds of this mode.
		/// </summary>
		private TimeSpan progressSavedTime;
		/// <summary>
		/// Null until the save notice is first drawn, then fixed, so the notice does not jump if
		/// the player moves.
		/// </summary>
		private bool? progressTop;
		/// <summary>
		/// When false, Start clears the vehicle and ends the super state; when true it rebuilds the
		/// vehicle on the window clone. A saved temporary player state forces it to true.
		/// </summary>
		private bool preserveTemporaryState = false;
		private MenuStack shopMenu = new MenuStack();

		/// <summary>
		/// Only stores state; all entity and window setup waits for Start.
		/// </summary>
		public OverworldMode(Container parent, OverworldState overworld, bool preserveTemporaryState) : base(parent)
		{
			this.overworld = overworld;
			this.preserveTemporaryState = preserveTemporaryState;
			this.map = this.overworld.Map;
		}

		public override void Start()
		{
			Achievement.UBootLevels.Clear();

			// An unbounded search from the origin returns any player entity. If the map has none,
			// a default Yuzu is added so that a player always exists.
			this.player = (Player) this.map.GetNearestPlayer(0, 0, double.MaxValue);
			if (this.player == null)
			{
				this.player = new Yuzu(-1, JVal.Null, Vector2.Zero) { IsPlayer = true };
				this.map.Entities.Add(this.player);
			}

			// The found entity is swapped for the result of MakePlayerEntity for
			// GameState.ActivePlayer, so the map holds the active character. Map is set before the
			// entity is added back.
			this.map.Entities.Remove(this.player);
			this.player = Player.MakePlayerEntity(this.player, Core.GameState.ActivePlayer);
			this.player.Map = this.map;
			this.map.Entities.Add(this.player);
			this.playerTraversal = new OverworldTraversal(this.player, this.overworld, false);
			if (this.player.Name.IsNullOrEmpty())
			{
				this.player.Name = player.ActorName;
			}

			// The player is still in map.Entities, so this loop also gives the player an entry
			// here, separate from playerTraversal.
			this.entityTraversal = new Dictionary<Entity, OverworldTraversal>();

			foreach (Entity entity in this.map.Entities)
			{
				// Unnamed entities get a generated name from their type and ID, for example type T
				// with ID 7 becomes "noname T:7". Names matter later: EnterEnt passes the name,
				// and SetClearedLevels removes entities by name.
				if (entity.Name.IsNullOrEmpty())
				{
					entity.Name = StringCache.Format(
						"noname {0}:{1}",
						entity.GetType().Name,
						StringCache.ToStringCached(entity.ID)
					);
				}

				IOverworldEnt owEnt = entity as IOverworldEnt;
				if (owEnt != null)
				{
					owEnt.MakeOverworld();
				}

				// Non-player entities get true as the third argument. A Current of (-1, -1) means
				// no stored node yet, so the entity's rounded position, minus the overworld
				// offset, is stored as its node before the entity is snapped to Current plus the
				// offset.
				OverworldTraversal trav = this.entityTraversal[entity] = new OverworldTraversal(
					entity,
					this.overworld,
					!(entity is Player)
				);

				if (trav.Current == new Point(-1, -1))
				{
					overworld.StorePosition(entity, (Point) (entity.Position - trav.OverworldOffset).Round());
				}
				entity.Position = trav.Current + trav.OverworldOffset;
			}

			this.renderer = new GameRenderer { Map = this.map };

			// The player window draws and moves this non-player clone, not the map's player.
			// TryUse, the vehicle restore and ChangeState below all act on the clone.
			Player clone = (Player) this.player.Clone();
			clone.IsPlayer = false;
			clone.IsOverworldClone = true;
			this.playerWindow = OverworldPlayerWindow.Instance;
			this.playerWindow.Player = clone;
			this.playerWindow.Position = new Point(36, -2);
			this.playerWindow.Reset();

			this.menu = OverworldMenu.Instance;
			this.menu.Reset();

			this.Particles = new List<ParticleRef>();

			// This must run after both traversal setups: it may move playerTraversal and remove
			// entries from entityTraversal, and it can start an animated effect for the level
			// cleared last.
			this.SetClearedLevels();

			// Completed effects are replayed at once, only once per overworld state, so earlier
			// tile swaps reappear without animation.
			if (!Core.GameState.CurrentOverworld.HaveEffectsBeenInitialized)
			{
				InitEffects(Core.GameState.CurrentOverworld.CompletedEffects);
				Core.GameState.CurrentOverworld.HaveEffectsBeenInitialized = true;
			}

			Time.ResetCustom("AITime");

			// Pending rewards are added to the inventory, skipping None, and the list is then
			// cleared so each reward is granted only once.
			if (Core.GameState.Inventory != null && Core.GameState.Inventory.Pending != null)
			{
				foreach (PendingReward rew in Core.GameState.Inventory.Pending)
				{
					if (rew.Item != InventoryItems.None)
					{
						Core.GameState.Inventory.Add(rew.Item);
					}
				}
				Core.GameState.Inventory.Pending.Clear();
			}

			if (Core.GameState.SavedTemporaryPlayerState != null)
			{
				this.preserveTemporaryState = true;
				Console.WriteLine("Restoring temporary state for player due to entry to overworld");
				Core.GameState.RestoreSavedPlayerState();
			}

			// Without preserved state, the vehicle state is reset to its default and any super
			// state is stopped. Otherwise a vehicle is rebuilt from PlayerVehicle and entered by
			// the window clone.
			if (!preserveTemporaryState)
			{
				Core.GameState.ActiveState.Vehicle = default(VehicleState);
				if (this.player.IsSuper)
				{
					this.player.StopSuperFox(false);
				}
			}
			else
			{
				VehicleState vs = Core.GameState.PlayerVehicle;
				Entity veh = vs.Create() as Entity;
				if (veh != null)
				{
					veh.Map = this.playerWindow.Player.Map;
					this.playerWindow.Player.EnterVehicle(veh);
				}
			}

			playerWindow.Player.ChangeState(Core.GameState.Player, true);

			// Saving after the reward, effect and flag changes above stores them together.
			Core.GameState.Save();

			// A saved mid-enemy-turn state resumes the enemy movement on entry.
			if (Core.GameState.CurrentOverworld.IsEnemyTurn)
			{
				this.StartEnemyTurns();
			}
		}

		/// <summary>
		/// Replays effects with immediate set and the Load type, so PerformEffect runs each swapper
		/// to the end at once.
		/// </summary>
		private void InitEffects(List<string> effectNames)
		{
			foreach (string name in effectNames)
			{
				this.PerformEffect(name, true, OverworldEffectType.Load);
			}
		}

		public override void Stop()
		{
		}

		/// <summary>
		/// Does nothing while the coroutine is still running. A finished coroutine is taken out of
		/// Core.Coroutines and flagged for reset, so its endless loop starts a fresh pass instead
		/// of a new coroutine being built. The coroutine is created only on the first call.
		/// </summary>
		private void StartEnemyTurns()
		{
			if (this.enemyTurns != null && !this.enemyTurnsDone && this.enemyTurns.Status != CoStatus.Complete)
			{
				return;
			}

			if (this.enemyTurns != null)
			{
				Core.Coroutines.Remove(this.enemyTurns);
				this.enemyTurnsReset = true;
			}
			else
			{
				this.enemyTurns = Coroutine.Create<int>(this.DoEnemyTurns());
			}
			Core.Coroutines.Add(this.enemyTurns);
			this.isEnemyTurn = true;
		}

		/// <summary>
		/// Each pass waits for any menu to close, then works in three phases: start every
		/// non-player traversal with one-frame yields, step them until all report NpcDone, then
		/// idle until a reset. A reset seen after any yield jumps back to the top of the loop.
		/// </summary>
		private IEnumerable<int> DoEnemyTurns()
		{
			while (true)
			{
				while (this.menu.InMenu()) yield return 1;

				this.enemyTurnsDone = false;
				this.enemyTurnsReset = false;

				// Entities that are dead, dying or not enemies leave the dictionary, and newly
				// present enemies are added. Removing keys is allowed here because the loop
				// iterates map.Entities, not the dictionary.
				foreach (Entity entity in this.map.Entities)
				{
					if (entity.Dead || entity.Dying || !entity.IsEnemy)
					{
						this.entityTraversal.Remove(entity);
					}
					else if (!this.entityTraversal.ContainsKey(entity))
					{
						this.entityTraversal[entity] = new OverworldTraversal(
							entity,
							this.overworld,
							!(entity is Player)
						);
					}
				}

				foreach (var kvp in this.entityTraversal)
				{
					var entity = kvp.Key;
					var trav = kvp.Value;
					if (!(entity is Player))
					{
						trav.InitMoveNpc();
						trav.MoveNpc();
						yield return 1;
						// This break only leaves the foreach; the check after the loop restarts
						// the pass.
						if (this.enemyTurnsReset) break;
					}
				}

				if (this.enemyTurnsReset) continue;

				while (!this.enemyTurnsReset)
				{
					bool allDone = true;
					foreach (var kvp in this.entityTraversal)
					{
						var entity = kvp.Key;
						var trav = kvp.Value;
						if (!(entity is Player) && !trav.NpcDone)
						{
							// An enemy standing still on the player's node stops at once. An idle
							// enemy on a spot that is not a valid stop retries MoveNpc(true) and
							// stops if that fails. An enemy still in motion keeps allDone false,
							// and MoveNpc starts its next step when it is not traversing.
							if (!trav.IsTraversing && trav.IsPlayerPos())
							{
								trav.StopNpc();
							}
							else if (!trav.NpcMoving)
							{
								if (trav.IsTraversing)
								{
									allDone = false;
								}
								else if (!trav.IsValidNpcStop(this.entityTraversal))
								{
									if (!trav.MoveNpc(true))
									{
										trav.StopNpc();
									}
									else
									{
										yield return 1;
										if (this.enemyTurnsReset) break;
										allDone = false;
									}
								}
								else
								{
									trav.StopNpc();
								}
							}
							else
							{
								if (!trav.IsTraversing)
								{
									trav.MoveNpc();
									yield return 1;
									if (this.enemyTurnsReset) break;
								}
								allDone = false;
							}
						}
					}

					// The loop waits one frame per round, so phase 2 ends on the first round where
					// every non-player traversal is done.
					if (this.enemyTurnsReset || allDone) break;
					yield return 1;
				}

				if (this.enemyTurnsReset) continue;

				this.enemyTurnsDone = true;
				do
				{
					yield return 1;
				}
				while (!this.enemyTurnsReset);
			}
		}

		/// <summary>
		/// Yields Point(-1, -1), which lies outside the map, as a pause step. Three bonus tile
		/// layers are shown in turn, 20 pauses before the first and 60 after each, with a slam
		/// sound unless the swapper is immediate.
		/// </summary>
		private IEnumerable<Point> BonusSequence()
		{
			for (int i = 0; i < 20; ++i) yield return new Point(-1, -1);
			this.map.MakeActiveLayer("bonus world detail");
			this.map.MakeActiveLayer("bonus world tiles1");
			if (this.tileSwapper != null && !this.tileSwapper.IsImmediate)
				Audio.PlaySound(AssetType.SfxSlam, 2, 1, false);
			for (int i = 0; i < 60; ++i) yield return new Point(-1, -1);

			this.map.RemoveActiveLayer("bonus world tiles1");
			this.map.MakeActiveLayer("bonus world tiles2");
			if (this.tileSwapper != null && !this.tileSwapper.IsImmediate)
				Audio.PlaySound(AssetType.SfxSlam, 2, 1, false);
			for (int i = 0; i < 60; ++i) yield return new Point(-1, -1);

			this.map.RemoveActiveLayer("bonus world tiles2");
			this.map.MakeActiveLayer("bonus world tiles3");
			if (this.tileSwapper != null && !this.tileSwapper.IsImmediate)
				Audio.PlaySound(AssetType.SfxSlam, 2, 1, false);
			for (int i = 0; i < 60; ++i) yield return new Point(-1, -1);

			// Collects every cell that is non-blank in either road layer, converting map
			// coordinates to layer-local indices through Area.Left and Area.Top.
			List<Point> points = new List<Point>();
			var roadLight = map.GetLayer("road to bonus sprite layer 1", false);
			var roadSprite = map.GetLayer("road to bonus sprite layer 2", false);
			for (int x = 0; x < map.Width; ++x)
			{
				for (int y = 0; y < map.Height; ++y)
				{
					Point p = new Point(x, y);
					if (roadLight.Area.Contains(p) && !roadLight.Tiles[p.X - roadLight.Area.Left, p.Y - roadLight.Area.Top].IsBlank)
					{
						points.Add(p);
					}
					else if (roadSprite.Area.Contains(p) && !roadSprite.Tiles[p.X - roadSprite.Area.Left, p.Y - roadSprite.Area.Top].IsBlank)
					{
						points.Add(p);
					}
				}
			}

			int cnt = 0;
			// Points are revealed by descending X and then descending Y, so (3,4), (3,1), (2,5)
			// come in that order. Each point is followed by two pauses. The post-increment plays
			// the cloth sound on the 1st, 4th, 7th point and so on.
			foreach (Point p in points.OrderByDescending((t) => t.X).ThenByDescending((t) => t.Y))
			{
				yield return p;
				yield return new Point(-1, -1);
				yield return new Point(-1, -1);
				if ((cnt++) % 3 == 0 && !this.tileSwapper.IsImmediate) Audio.PlaySound(AssetType.SfxCloth, 2, 1, false);
			}

			// Level entrances are then rebuilt from the default layer, and the done flag stops
			// Update from starting this effect again.
			this.map.SetEntrancesFromLayer(map.GetLayer("default sprite layer 2", true));
			Core.GameState.Flags.Add("bonus realm effect done");
			if (!this.tileSwapper.IsImmediate)
				this.menu.OpenBonusRealmMessage();
		}

		/// <summary>
		/// Sweeps anti-diagonals, first from each top-row cell down and to the left, then from each
		/// right-column cell below the top. A pause point follows every two cells, with the count
		/// carried across diagonals. On a 3x2 map this gives
		/// (0,0),(1,0),P,(0,1),(2,0),P,(1,1),(2,1),P, which visits each cell once.
		/// </summary>
		private IEnumerable<Point> FlipSequence()
		{
			int cx = 0;
			int cy = 0;
			int cn = 0;

			for (int x = 0; x < map.Width; ++x)
			{
				cx = x;
				cy = 0;
				while (cx >= 0 && cy < map.Height)
				{
					yield return new Point(cx, cy);
					--cx;
					++cy;

					if (++cn >= 2)
					{
						cn = 0;
						yield return new Point(-1, -1);
					}
				}
			}

			for (int y = 1; y < map.Height; ++y)
			{
				cx = map.Width - 1;
				cy = y;
				while (cx >= 0 && cy < map.Height)
				{
					yield return new Point(cx, cy);
					--cx;
					++cy;

					if (++cn >= 2)
					{
						cn = 0;
						yield return new Point(-1, -1);
					}
				}
			}
		}

		/// <summary>
		/// Items act on the player window's clone, not on the map player; with no clone, nothing is
		/// used.
		/// </summary>
		public bool TryUse(InventoryItems type, InventoryItemProps props)
		{
			Player player = this.playerWindow.Player;
			if (player == null) return false;
			return props.OnUse(player);
		}

		/// <summary>
		/// Always returns true and does nothing on the overworld; SpecialButton and OpenUrl below
		/// do the same.
		/// </summary>
		public override bool AltButton(bool held, GameInput e)
		{
			return true;
		}

		public override bool SpecialButton(bool held, GameInput e)
		{
			return true;
		}

		public override bool OpenUrl(Franca.InputDevice device, GameInput e)
		{
			return true;
		}

		/// <summary>
		/// Ignored while control is blocked or any menu is open.
		/// </summary>
		public override bool Move(InputDirection dir, bool held, GameInput e)
		{
			if (!this.PlayerControl || this.menu.InMenu() != false)
			{
				return true;
			}

			this.playerTraversal.MovePlayer(dir);
			return true;
		}

		/// <summary>
		/// Only a fresh press, not a held button, tries to enter the node the player stands on.
		/// </summary>
		public override bool MainButton(bool held, GameInput e)
		{
			if (!this.PlayerControl || this.menu.InMenu() != false)
			{
				return true;
			}

			if (!held)
			{
				this.Enter(playerTraversal.Current.X, playerTraversal.Current.Y);
			}

			return true;
		}

		/// <summary>
		/// Opens the root menu only on a fresh press, passing whether warping is currently allowed.
		/// </summary>
		public override bool BackButton(GameInput e, bool held)
		{
			if (!this.PlayerControl || this.menu.InMenu() != false)
			{
				return true;
			}

			if (!held)
			{
				this.menu.OpenRootMenu(Core.GameState.CanWarp);
			}

			return true;
		}

		/// <summary>
		/// Toggles the inventory: opens it when no menu is open. When the inventory is showing, it
		/// cancels only if this input is not also bound in the Menu category. With any other menu
		/// open, it does nothing.
		/// </summary>
		public override bool StartButton(GameInput e)
		{
			if (!this.PlayerControl)
			{
				return true;
			}

			if (this.menu.InMenu())
			{
				if (this.menu.Current != null && this.menu.Current.ChildWindow as InventoryWindow != null)
				{
					bool overlap;
					if (Core.ControllerType == ControllerType.Keyboard)
					{
						overlap = KbBindings.InputOverlapsWithCategory(e, BindCategory.Menu);
					}
					else
					{
						overlap = GpBindings.InputOverlapsWithCategory(e, BindCategory.Menu);
					}

					if (!overlap)
					{
						this.menu.Cancel(e);
					}
				}
			}
			else
			{
				this.menu.OpenInventory();
			}

			return true;
		}

		/// <summary>
		/// This and the next three handlers only forward to the menu, and only while a menu is
		/// open.
		/// </summary>
		public override bool Navigate(InputDirection dir, GameInput e)
		{
			if (!this.PlayerControl || !this.menu.InMenu())
			{
				return true;
			}

			this.menu.Move(dir, e);
			return true;
		}

		public override bool Accept(GameInput e)
		{
			if (!this.PlayerControl || !this.menu.InMenu())
			{
				return true;
			}

			this.menu.Accept(e);
			return true;
		}

		public override bool Cancel(GameInput e)
		{
			if (!this.PlayerControl || !this.menu.InMenu())
			{
				return true;
			}

			this.menu.Cancel(e);
			return true;
		}

		public override bool MenuSpecial(GameInput e)
		{
			if (!this.PlayerControl || !this.menu.InMenu())
			{
				return true;
			}

			this.menu.Special(e);
			return true;
		}

		/// <summary>
		/// Works the same way as StartButton, but for the debug window.
		/// </summary>
		public void OpenCloseDebugMenu(GameInput e)
		{
			if (!this.PlayerControl)
			{
				return;
			}

			if (this.menu.InMenu())
			{
				if (this.menu.Current != null && this.menu.Current.ChildWindow as DebugWindow != null)
				{
					bool overlap;
					if (Core.ControllerType == ControllerType.Keyboard)
					{
						overlap = KbBindings.InputOverlapsWithCategory(e, BindCategory.Menu);
					}
					else
					{
						overlap = GpBindings.InputOverlapsWithCategory(e, BindCategory.Menu);
					}

					if (!overlap)
					{
						this.menu.Cancel(e);
					}
				}
			}
			else
			{
				this.menu.OpenDebugWindow();
			}
		}

		/// <summary>
		/// Maps effect names to map changes. The four season effects and the bonus reveal build a
		/// TileSwapper only for the Load or ExitLevel types, and the two autumn ones also need the
		/// matching active player. The prison road layer appears for any type, and the shop
		/// tutorial opens once, guarded by its flag. Unknown names do nothing. The result is always
		/// true, so callers record even skipped effects as completed.
		/// </summary>
		private bool PerformEffect(string effect, bool immediate, OverworldEffectType type)
		{
			switch (effect)
			{
			case "world1 autumn yuzu":
				if ((type == OverworldEffectType.Load || type == OverworldEffectType.ExitLevel) && Core.GameState != null && Core.GameState.ActivePlayer == PlayerType.Yuzu)
				{
					this.tileSwapper = TileSwapper.FromPrefixedLayerNames(this.map, "autumn", "summer", this.FlipSequence().GetEnumerator(), immediate);
					this.tileSwapperText = SeasonsText;
				}
				break;
			case "world1 autumn kiri":
				if ((type == OverworldEffectType.Load || type == OverworldEffectType.ExitLevel) && Core.GameState != null && Core.GameState.ActivePlayer == PlayerType.Kiri)
				{
					this.tileSwapper = TileSwapper.FromPrefixedLayerNames(this.map, "autumn", "summer", this.FlipSequence().GetEnumerator(), immediate);
					this.tileSwapperText = SeasonsText;
				}
				break;
			case "world1 winter":
				if (type == OverworldEffectType.Load || type == OverworldEffectType.ExitLevel)
				{
					this.tileSwapper = TileSwapper.FromPrefixedLayerNames(this.map, "winter", "summer", this.FlipSequence().GetEnumerator(), immediate);
					this.tileSwapperText = SeasonsText;
				}
				break;
			case "world1 spring":
				if (type == OverworldEffectType.Load || type == OverworldEffectType.ExitLevel)
				{
					this.tileSwapper = TileSwapper.FromPrefixedLayerNames(this.map, "spring", "summer", this.FlipSequence().GetEnumerator(), immediate);
					this.tileSwapperText = SeasonsText;
				}
				break;
			case "Elemental prison road":
				this.map.MakeActiveLayer("prison road");
				break;
			case "world2 shop tutorial":
				if (Core.GameState != null && Core.GameState.Flags != null && !Core.GameState.HasFlag("World2 Cat Shop Tutorial Seen"))
				{
					Core.GameState.Flags.Add("World2 Cat Shop Tutorial Seen");
					this.menu.OpenShopTutorial();
				}
				break;
			case "bonus world reveal":
				if (type == OverworldEffectType.Load || type == OverworldEffectType.ExitLevel)
				{
					this.tileSwapper = TileSwapper.FromPrefixedLayerNames(this.map, "road to bonus", "default", this.BonusSequence().GetEnumerator(), immediate);
				}
				break;
			}

			// With immediate set, whatever swapper is pending is run to the end and cleared
			// together with its text and sound, including one left by an earlier non-immediate
			// call. Without it, the swapper stays for Update to step each frame.
			if (immediate && this.tileSwapper != null)
			{
				this.tileSwapper.RunUntilCompletion();
				this.tileSwapper = null;
				this.tileSwapperText = null;
				if (this.tileSwapperSound != null)
				{
					this.tileSwapperSound.Stop();
					this.tileSwapperSound = null;
				}
			}

			return true;
		}

		/// <summary>
		/// Uses the first tile marked IsCleared, in tileset order, as the replacement tile for
		/// cleared level nodes. It then runs the effect of the most recently cleared level, places
		/// the character on the prison road in "portal-realm", and removes entities whose levels
		/// are cleared. Enter and WarpTo call it again after marking a level cleared.
		/// </summary>
		private void SetClearedLevels()
		{
			HashSet<int> cleared = this.overworld.ClearedLevels;

			string assetName = null;
			int tileID = 0;
			foreach (TilesetInfo ts in this.map.Tilesets)
			{
				foreach (TileInfo tile in ts.Tileset)
				{
					if (tile != null && tile.Overworld.IsCleared)
					{
						assetName = ts.Tileset.TilesetName;
						tileID = tile.ID;
						break;
					}
				}

				if (assetName != null) break;
			}

			if (assetName != null)
			{
				foreach (MapLayer layer in this.map.ActiveLayers)
				{
					// Layer tiles are indexed relative to the layer's area. A level tile whose
					// index is cleared and that lacks DoNotClear is removed when RemoveOnClear is
					// set, and is otherwise replaced by the cleared tile.
					foreach (Point point in layer.Area.Points)
					{
						MapTile tile = layer.Tiles[point.X - layer.Area.Left, point.Y - layer.Area.Top];
						TileInfo tileInfo = this.map.GetTile(tile.ID);

						if (tileInfo.Overworld.IsLevel && !tileInfo.Overworld.DoNotClear && cleared.Contains(tileInfo.Overworld.LevelIndex))
						{
							if (tileInfo.Overworld.RemoveOnClear)
							{
								this.map.RemoveTile(point.X, point.Y, layer.Name);
							}
							else
							{
								this.map.SetTile(point.X, point.Y, layer.Name, assetName, tileID);
							}
						}
					}
				}
			}
			else
			{
				Console.WriteLine("Warning! Can't find 'clearedLevel' tile in overworld map '{0}'", this.map.Parent.Filename);
			}

			// LastClearedLevel is reset to -1 before the effect runs, so the effect for that level
			// is attempted only once. The effect is animated, not immediate.
			if (Core.GameState.CurrentOverworld.LastClearedLevel >= 0)
			{
				int last = Core.GameState.CurrentOverworld.LastClearedLevel;
				Core.GameState.CurrentOverworld.LastClearedLevel = -1;

				string effect;
				if (this.map.LevelEffects.TryGetValue(last, out effect) && !Core.GameState.CurrentOverworld.CompletedEffects.Contains(effect))
				{
					if (this.PerformEffect(effect, false, OverworldEffectType.ExitLevel))
					{
						Core.GameState.CurrentOverworld.CompletedEffects.Add(effect);
					}
				}
			}

			if (this.map.Parent.MapName == "portal-realm")
			{
				// The Kiri and Yuzu branches match except for their flags. The node move happens
				// once, guarded by the Done flag, while the road effect is rechecked on each call
				// against CompletedEffects.
				if (Core.GetActivePlayer() == PlayerType.Kiri && Core.GameState.HasFlag(KiriToElementalPrisonFlag))
				{
					if (!Core.GameState.HasFlag(KiriToElementalPrisonDoneFlag))
					{
						Core.GameState.Flags.Add(KiriToElementalPrisonDoneFlag);
						this.playerTraversal.Current = new Point(14, 9);
						this.playerTraversal.Parent.Position = this.playerTraversal.Current + this.playerTraversal.OverworldOffset;
						this.playerTraversal.NodeEnteredDirection = InputDirection.Up;
					}

					string effect = "Elemental prison road";
					if (!Core.GameState.CurrentOverworld.CompletedEffects.Contains(effect) && this.PerformEffect(effect, true, OverworldEffectType.ExitLevel))
					{
						Core.GameState.CurrentOverworld.CompletedEffects.Add(effect);
					}
				}
				else if (Core.GetActivePlayer() == PlayerType.Yuzu && Core.GameState.HasFlag(YuzuToElementalPrisonFlag))
				{
					if (!Core.GameState.HasFlag(YuzuToElementalPrisonDoneFlag))
					{
						Core.GameState.Flags.Add(YuzuToElementalPrisonDoneFlag);
						this.playerTraversal.Current = new Point(14, 9);
						this.playerTraversal.Parent.Position = this.playerTraversal.Current + this.playerTraversal.OverworldOffset;
						this.playerTraversal.NodeEnteredDirection = InputDirection.Up;
					}

					string effect = "Elemental prison road";
					if (!Core.GameState.CurrentOverworld.CompletedEffects.Contains(effect) && this.PerformEffect(effect, true, OverworldEffectType.ExitLevel))
					{
						Core.GameState.CurrentOverworld.CompletedEffects.Add(effect);
					}
				}
			}

			HashSet<string> entNames = Core.GameState.CurrentOverworld.ClearedEntityLevels;

			// Iterates backwards so RemoveAt does not skip the entity that shifts into the freed
			// index. Names are compared case-insensitively.
			for (int i = this.map.Entities.Count - 1; i >= 0; --i)
			{
				if (entNames.Contains(this.map.Entities[i].Name, StringHelper.CaseInsensitiveComparer))
				{
					Entity entity = this.map.Entities[i];
					this.map.Entities.RemoveAt(i);
					this.entityTraversal.Remove(entity);
				}
			}
		}

		/// <summary>
		/// Refuses while the player is moving between nodes.
		/// </summary>
		public bool EnterLevelFromTrigger(string levelName, int levelIndex)
		{
			if (this.IsTraversing)
			{
				return false;
			}

			return Enter(levelName, levelIndex);
		}

		private bool Enter(int x, int y)
		{
			if (this.IsTraversing)
			{
				return false;
			}

			int levelIndex;
			string level, warp;
			// Any TryEnter result other than Success plays the error sound. A non-empty warp name
			// takes priority over the level name.
			if (this.playerTraversal.TryEnter(x, y, out levelIndex, out level, out warp, true) != TryEnterResult.Success)
			{
				Audio.PlaySound(AssetType.SfxWrong, 1, 1, false);
				return false;
			}

			if (!warp.IsNullOrEmpty())
			{
				return WarpTo(levelIndex, warp);
			}

			return this.Enter(level, levelIndex);
		}

		/// <summary>
		/// If the parent cannot enter the level, the level is marked cleared and the tiles are
		/// refreshed, so the node shows as cleared from then on.
		/// </summary>
		private bool Enter(string level, int levelIndex)
		{
			if (!Parent.EnterLevel(level, levelIndex, false))
			{
				this.overworld.ClearLevel(levelIndex);
				this.SetClearedLevels();
				return false;
			}

			return true;
		}

		private bool WarpTo(int levelIndex, string warp)
		{
			// An unknown warp name is handled like a failed level entry: the level is cleared and
			// the tiles refreshed.
			AdvanceToWorld dest;
			if (!AdvanceToWorld.Warps.TryGetValue(warp, out dest))
			{
				this.overworld.ClearLevel(levelIndex);
				this.SetClearedLevels();
				return false;
			}

			dest.Finish();
			return true;
		}

		/// <summary>
		/// Entities whose level has no map name cannot be entered. Otherwise the entity's Name is
		/// passed, which Start ensures is never empty.
		/// </summary>
		private bool EnterEnt(Entity ent, IOverworldEnt owEnt, OverworldTraversal trav)
		{
			if (owEnt.Level.MapName == null)
			{
				return false;
			}

			return this.Parent.EnterLevel(owEnt.Level, ent.Name, false);
		}

		private bool IsTraversing { get { return this.playerTraversal.IsTraversing; } }

		private void PlayMusic()
		{
			Game.PlayMusic(map);
			this.OnPlayMusic();
		}

		public override void OnPlayMusic()
		{
			this.playingMusic = true;
		}

		/// <summary>
		/// The menu updates first, even when player control is blocked.
		/// </summary>
		public override void Update()
		{
			this.menu.Update();

			if (!this.playingMusic)
			{
				this.PlayMusic();
			}

			// Only when no swapper is running does the bonus reveal get checked, which happens in
			// "portal-realm" once the available flag is set and the done flag is not.
			// CompletedEffects prevents a second start.
			if (tileSwapper != null)
			{
				if (!tileSwapper.Swap())
				{
					tileSwapper = null;
				}
			}
			else if (this.map.Parent.MapName == "portal-realm" && Core.GameState.HasFlag("bonus realm now available") && !Core.GameState.HasFlag("bonus realm effect done"))
			{
				string effect = "bonus world reveal";
				if (!Core.GameState.CurrentOverworld.CompletedEffects.Contains(effect) && this.PerformEffect(effect, false, OverworldEffectType.ExitLevel))
				{
					Core.GameState.CurrentOverworld.CompletedEffects.Add(effect);
				}
			}

			if (this.isEnemyTurn)
			{
				if (this.enemyTurns == null || this.enemyTurnsDone || this.enemyTurns.Status == CoStatus.Complete)
				{
					this.isEnemyTurn = false;
				}
			}

			if (this.map != null && this.map.Entities != null)
			{
				foreach (Entity ent in this.map.Entities)
				{
					ent.Animate();
				}
			}


			// An overworld entity with a level that shares the player's node is entered, and
			// Update returns after the first successful entry.
			if (this.PlayerControl)
			{
				foreach (Entity ent in this.map.Entities)
				{
					IOverworldEnt owEnt = ent as IOverworldEnt;
					OverworldTraversal trav;
					if (owEnt != null && owEnt.Level != null && this.entityTraversal.TryGetValue(ent, out trav) && trav.Current == this.playerTraversal.Current && this.EnterEnt(ent, owEnt, trav))
					{
						return;
					}
				}
			}
		}

		/// <summary>
		/// Draw order matters: map, bobbing clouds, player window, power-up particles over it, coin
		/// counter, hints, entry prompt, menu, save notice, then season text on top.
		/// </summary>
		public override void Render(SpriteBatch batch)
		{
			Core.RenderTweens.Update(Time.Game);
			Core.RealTimeTweens.Update(Time.Real);
			this.CleanupParticles();

			this.renderer.UpdateCamera(0, 0);
			this.renderer.Render(batch, this.player, null, false, false, false, false);

			batch.Begin(BatchSortMode.Tiled, TextureFilter.Point, TextureWrap.Tiled, null);

			SubTexture cloudsUpper = Assets.Get<SubTexture>(AssetType.CloudsGuiUpper);
			SubTexture cloudsLower = Assets.Get<SubTexture>(AssetType.CloudsGuiLower);

			if (cloudsUpper != null)
			{
				// Calc.Wave moves each cloud strip up and down by up to 2 pixels; the lower strip
				// is phase-shifted so the two do not move together.
				batch.Draw(cloudsUpper, new Vector2(0, -Calc.Wave(Time.Game, 2) * 2).Round(), Color.White, SpriteEffects.None, 0);
			}
			if (cloudsLower != null)
			{
				batch.Draw(cloudsLower, new Vector2(Core.ScreenWidth - cloudsLower.Width, Core.ScreenHeight - cloudsLower.Height + Calc.Wave((Time.Game.TotalSeconds + Math.PI / 4) * 2) * 2).Round(), Color.White, SpriteEffects.None, 0);
			}

			batch.End();

			if (player != null && playerWindow != null)
			{
				this.RenderPlayerCharacter(batch);
			}

			renderer.RenderParticles(batch, this.Particles, RenderParticlesPowerUp);

			batch.Begin(BatchSortMode.Tiled, TextureFilter.Point, TextureWrap.Tiled, null);

			ISpriteFrame coin = renderer.GetCoinFrame();
			// The coin icon sits 24 pixels in from the bottom-right corner, and the count is
			// right-aligned 2 pixels to its left.
			Vector2 pos = new Vector2(Core.ScreenWidth - 24, Core.ScreenHeight - 24);
			ISpriteFrameExtensions.Draw(batch, coin, pos, Color.White, 0);

			batch.End();

			string n = Core.GameState != null ? StringCache.ToStringCached(Core.GameState.Coins) : "?";
			var size = MainFont.Measure(n);
			MainFont.Draw(n, pos + new Vector2(-size.Width - 2, 1), Core.Colors.LevelIndicatorText, Core.Colors.LevelIndicatorStroke);

			if (!Core.HideUI)
			{
				if (menu == null || menu.Current == null) // Menu isn't open
				{
					// hintY is 27 pixels above the bottom edge, so on any screen taller than 54
					// pixels it lies in the lower half. For a 240-pixel screen, 213 > 120 gives
					// left alignment at x = 4. The menu hint sits 17 pixels below the inventory
					// hint.
					string hint = Core.GameState.CanWarp ?  MenuHintText : NoWarpMenuHintText;
					int hintY = Core.ScreenHeight - 27;
					int hintX = hintY > Core.ScreenHeight / 2 ? 4 : Core.ScreenWidth - 4;
					var hintAlign = hintY > Core.ScreenHeight / 2 ? HAlign.Left : HAlign.Right;

					if (Core.GameState != null && Core.GameState.HasInventoryItems)
					{
						MainFont.DrawAligned(StringMacros.ProcessBinds(InventoryHintText), new Vector2(hintX, hintY), Core.Colors.LevelIndicatorText, hintAlign, VAlign.Center, Core.Colors.LevelIndicatorStroke);
					}
					MainFont.DrawAligned(StringMacros.ProcessBinds(hint), new Vector2(hintX, hintY + 17), Core.Colors.LevelIndicatorText, hintAlign, VAlign.Center, Core.Colors.LevelIndicatorStroke);
				}
			}

			// The prompt needs a level at the player's node. It shows when the current character
			// cannot enter (the swap text) or when the level is not yet cleared.
			if (tileSwapper == null && playerTraversal.CanEnter(false))
			{
				bool entable = this.playerTraversal.CanEnter(true);

				if (!entable || this.playerTraversal.IsCleared() == false)
				{
					// Blinks: the text is drawn only while the scaled wave is at least 0.5, timed
					// from EnterTextStartTime.
					if (!menu.InMenu() && Calc.Wave(Time.Real - playerTraversal.EnterTextStartTime, 8) * 1.75 >= 0.5 && !Core.HideUI)
					{
						// Centered half a tile right of the node's left edge and 1.375 tiles above
						// it. If that lands at or above the top edge, it moves one tile below the
						// node's top; with a TileSize of 16 and Y = 1, y = -6 becomes 32.
						int x = Calc.Floor((playerTraversal.Current.X + 0.5) * Core.TileSize);
						int y = Calc.Floor((playerTraversal.Current.Y - 1.375) * Core.TileSize);
						if (y <= 0)
							y = Calc.Floor((playerTraversal.Current.Y + 1) * Core.TileSize);
						MainFont.DrawInto(StringMacros.ProcessBinds(entable ? EnterText : SwitchCharText), new Rectangle(x, y, 1, 1), Core.Colors.TextColor, HAlign.Center, VAlign.Top, false, true, Core.Colors.TextStroke);
					}
				}
			}


			if (menu.InMenu())
			{
				var pal = new Palette();
				if (this.player != null)
				{
					Character ch = Character.GetCharacter(this.player.ActorName);
					if (ch != null)
					{
						pal = ch.DialogBoxPal;
					}
				}

				this.menu.Render(batch, pal);
			}

			progressSavedTime += Time.RealElapsed;
			if (progressSavedTime < TimeSpan.FromSeconds(1.5))
			{
				int savedY;
				if (progressTop == null)
				{
					var pPos = this.player != null
						? renderer.GetRenderPosition(this.player)
						: Vector2.Zero;

					// Chosen once: the notice goes at the top (y = 48) when the player is drawn
					// below that line plus one line of text, and otherwise near the bottom.
					progressTop = pPos.Y > 48 + Core.MainFontLinespace;
				}
				savedY = progressTop.Value ? 48 : Core.ScreenHeight - 48;

				MainFont.DrawAligned(SaveText, new Vector2(Core.ScreenWidth / 2, savedY), Core.Colors.LevelIndicatorText, HAlign.Center, VAlign.Center, Core.Colors.LevelIndicatorStroke);
			}

			if (tileSwapper != null && !string.IsNullOrEmpty(tileSwapperText))
			{
				// The season sound loops from the first frame the text shows and is stopped on the
				// first frame after the swapper finishes.
				if (tileSwapperSound == null)
				{
					tileSwapperSound = Audio.PlaySound(AssetType.SfxSeasonChange, 1, 1, true);
				}

				MainFont.DrawInto(tileSwapperText, new Rectangle(0, 0, Core.ScreenWidth, Core.ScreenHeight), Core.Colors.LevelIndicatorText, HAlign.Center, VAlign.Center, true, true, Core.Colors.LevelIndicatorStroke);
			}
			else if (tileSwapperSound != null)
			{
				tileSwapperSound.Stop();
				tileSwapperSound = null;
			}
		}

		/// <summary>
		/// The palette comes from the clone's character. For Kiri, the minion is spawned each frame
		/// with its AI cleared and updated once, so the window can draw it alongside the clone.
		/// Finally the clone's Position is set to the world position of where the window draws it.
		/// </summary>
		private void RenderPlayerCharacter(SpriteBatch batch)
		{
			var palette = new Palette();
			var plr = this.playerWindow.Player;
			if (plr != null)
			{
				Character ch = Character.GetCharacter(plr.ActorName);
				if (ch != null)
				{
					palette = ch.DialogBoxPal;
				}
			}

			Entity minion = null;
			Kiri kiri = plr as Kiri;
			if (kiri != null)
			{
				kiri.SpawnMinion(false, true, true);
				minion = kiri.Minion;
				minion.SetAI(null);
				minion.Update();
			}

			this.playerWindow.Minion = minion;

			this.SetCloneProps(plr);
			this.SetCloneProps(minion);

			this.playerWindow.Update();
			this.playerWindow.Render(batch, palette);

			plr.Position = this.renderer.GetWorldPosition(this.playerWindow.GetPlayerRenderPos(this.playerWindow.X, this.playerWindow.Y, true));
		}

		/// <summary>
		/// Makes the clone look like it is walking while the player traverses. Left and right set
		/// the facing and sign, and other directions keep the current facing through Mirror. Once
		/// the traversal stops, SpeedX eases toward zero by elapsed seconds / 16 per frame without
		/// crossing it; at 60 fps that is about 0.00104 per frame.
		/// </summary>
		private void SetCloneProps(Entity entity)
		{
			if (entity == null)
			{
				return;
			}

			entity.WasOnGround = true;
			entity.Ground(true);
			if (this.playerTraversal.IsTraversing)
			{
				int speedMultiplier;
				if (this.playerTraversal.TraversalDirection == InputDirection.Left)
				{
					entity.Face(Direction.Left);
					speedMultiplier = -1;
				}
				else if (this.playerTraversal.TraversalDirection == InputDirection.Right)
				{
					entity.Face(Direction.Right);
					speedMultiplier = 1;
				}
				else
				{
					speedMultiplier = entity.Mirror ? -1 : 1;
				}

				entity.Move(this.playerTraversal.TraversalDirection);

				entity.SpeedX = Physics.GetMaxAccel(entity) * speedMultiplier;
				entity.Moving = true;
			}
			else
			{
				if (entity.SpeedX < 0)
				{
					entity.SpeedX = Math.Min(0, entity.SpeedX + Time.GameElapsed.TotalSeconds / 16);
				}
				else
				{
					entity.SpeedX = Math.Max(0, entity.SpeedX - Time.GameElapsed.TotalSeconds / 16);
				}
				entity.Moving = (entity.SpeedX != 0);
			}
		}

		/// <summary>
		/// The two filters split particles by the PowerUp flag; Render uses the power-up one after
		/// drawing the player window.
		/// </summary>
		public static bool RenderParticlesWithoutPowerUp(ParticleFlags flags)
		{
			return (flags & ParticleFlags.PowerUp) == ParticleFlags.None;
		}

		public static bool RenderParticlesPowerUp(ParticleFlags flags)
		{
			return (flags & ParticleFlags.PowerUp) != ParticleFlags.None;
		}

		public override Transition DefaultTransitionIn
		{
			get { return new FadeTransition(false, 0.1); }
		}

		public override Transition DefaultTransitionOut
		{
			get { return new FadeTransition(true, 0.1); }
		}

		public MapInstance Map { get { return this.map; } }
		public GameRenderer Renderer { get { return this.renderer; } }

		public override Franca.Audio.Music Music
		{
			get
			{
				return this.map != null && this.map.Parent != null
					? this.map.Parent.Music
					: null;
			}
		}

		public override Color? ClearColor
		{
			get
			{
				// Null means no clear color is requested for this mode.
				return null;
			}
		}

		Player IModeWithPlayer.Player { get { return this.player; } }
		/// <summary>
		/// Control is blocked during a transition, a tile swap, the player's own traversal, or an
		/// enemy turn. An open menu lifts only the enemy-turn block, so menu input still works
		/// while enemies wait, since DoEnemyTurns holds off while a menu is open.
		/// </summary>
		public bool PlayerControl { get { return (this.Transition == null || !this.Transition.Transitioning) && this.tileSwapper == null && !this.IsTraversing && !(this.isEnemyTurn && !this.menu.InMenu()); } }
	}
}
