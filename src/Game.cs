/*
 * Runs one playable level as a game mode. The constructor builds a map instance and picks the
 * player entity. Start applies saved player state, vehicles, scenes and layer scripts. Input
 * handlers pass each press first to the scene manager, then to the in-game menu, and only then to
 * the player. Update handles returned minigame results, the ticket count-up, music, arena logic,
 * AI, physics, entity removal and respawn, queued spawns, the death coroutine, coin tiles and
 * triggers, while Render draws the level and its overlays. Leaving the level, dying or restarting
 * replaces this mode with a fresh Game through Parent.ChangeMode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using File = System.IO.File;
using System.Linq;
using System.Threading.Tasks;
using Coroutines;
using Franca;
using Franca.Audio;
using Franca.Localization;
using Franca.Tweening;
using RalsaFen.Entities;
using RalsaFen.GUI;
using RalsaFen.MiniGames;
using RalsaFen.Sprites;
using RalsaFen.Scenes;
using RalsaFen.Scenes.MainScript;
using RalsaFen.Maps;
using RalsaFen.Transitions;

namespace RalsaFen
{
	/// <summary>
	/// The main game mode
	/// </summary>
	public partial class Game : Mode, IMapProvider, IRenderProvider, IModeWithInventory, IModeWithPlayer, IDebugMenuCapable
	{
		/// <summary>
		/// AltButton only considers an entity whose horizontal distance is strictly below this, and
		/// of those it picks the one with the smallest horizontal distance.
		/// </summary>
		public const double InteractDistX = 2.0; // horizontal
		/// <summary>
		/// Strict vertical bound for the same search, so an entity exactly 0.75 tiles above or
		/// below the player is never offered for interaction.
		/// </summary>
		public const double InteractDistY = 0.75; // vertical

        GameRenderer renderer;
		Player player;
		Map baseMap;
		MapInstance map;

		/// <summary>
		/// Kept across frames and passed by reference to Physics.Resolve, which may update it.
		/// NewFrame reads it to ask whether a physics tick will happen this frame.
		/// </summary>
		TimeSpan physicsAccumulator;
		/// <summary>
		/// Scratch list reused by every Update; it is cleared at the start of the removal pass so
		/// entries never leak into the next frame.
		/// </summary>
		List<Entity> removeList;
		/// <summary>
		/// Entities waiting to come back, each stored as a clone with either an absolute game time
		/// or null, which means "when off screen".
		/// </summary>
		List<RespawnInfo> respawnList;

		IngameMenu menu;
		bool paused;
		bool playingMusic;
		TimeSpan startedTime;

		Scene startScene;
		Scene endScene;
		/// <summary>
		/// The death coroutine created by Died. While it is non-null, PlayerControl is false.
		/// Update resumes it once per frame and clears it when it reports Done.
		/// </summary>
		Coroutine<double> levelEndRoutine;

		/// <summary>
		/// Built from the map in the constructor. Update starts it and tries to beat it every
		/// frame; the door game and the death path also read it.
		/// </summary>
		ArenaState arenaState;

		/// <summary>
		/// False until the first Update pass made under player control, so entities flagged
		/// ActivateOnLevelStart are force-activated during exactly that pass.
		/// </summary>
		bool autoActivatedEntities;

		/// <summary>
		/// Stays null until DoorGameInit seeds it. Before that, DoorGameReveal opens the first
		/// remaining door instead of a random one.
		/// </summary>
		Random doorGameRandom;

        [Localizable(false, "Button hint for opening inventory while in level")]
        public static string InventoryHintText = "[[INGAMEINVENTORY]] Items";
        [Localizable(false, "Button hint for opening inventory/menu while in level")]
        public static string MenuHintText = "Menu [[INGAMEMENU]]";
        [Localizable(false, "Button hint for exiting vehicles, please leave {0} as is")]
        public static string VehicleExitHintText = "Exit {0}";

        [Localizable(false, "Tutorial for how to do big boot stomp")]
        public static string BootStompText = "Jump+[[DOWN]] to stomp";

        [Localizable(false, "Shown at the top of the screen on maps where any damage means instant death")]
        public static string InstantDeathText = "!! Instant Death !!";

        [Localizable(false, "Text between [[ ]] are macros and should be left as is")]
        public static string TutorialText = "Move [[MOVEMENT]]\r\nJump [[JUMP]]\r\nRun/Grab [[RUNGRAB]]\r\nCrouch [[CROUCH]]\r\nMenu [[INGAMEMENU]]";

        [Localizable(false, "Text between [[ ]] are button macros and should be left as is")]
        public static string GrabText = "Grab [[RUNGRAB]]";
        [Localizable(false, "Text between [[ ]] are button macros and should be left as is")]
        public static string SpecialText = "Special [[SPECIAL]]\nHold to dash";
        [Localizable(false, "Text between [[ ]] are button macros and should be left as is")]
        public static string HighBounceText = "Hold [[JUMP]] to high bounce off enemies";
        [Localizable(false, "Text between [[ ]] are button macros and should be left as is")]
        public static string AttackText = "Attack [[ATTACK]]";

        [Localizable(false, "Prompt after clearing stage asking player to push a button")]
		public static string StageClearText = "Stage clear!\nPress any button to continue";

		/// <summary>
		/// A value of -1 means no ticket count-up is running. Otherwise it holds the ticket total
		/// from before the minigame's award, and Update animates from it.
		/// </summary>
		int fromTickets = -1;
		/// <summary>
		/// Last displayed ticket and score values. Update compares them against the new values to
		/// decide whether a tick sound is due.
		/// </summary>
		int curTickets;
		int fromScore;
		int curScore;
		/// <summary>
		/// Elapsed time of the count-up. It is compared against ticketDuration to get the 0..1
		/// progress.
		/// </summary>
		TimeSpan ticketTime;
		/// <summary>
		/// Game time of the last tick sound, so ticks play at most every 75 ms however fast the
		/// numbers change.
		/// </summary>
		TimeSpan ticketLastSoundTime;
		TimeSpan ticketDuration;
		const int timerGraceSeconds = 3;

		/// <summary>
		/// Entities queued to join the map at the end of Update, so map.Entities is never changed
		/// while it is being looped over. Because it is a set, queuing the same entity twice adds
		/// it once.
		/// </summary>
		HashSet<Entity> spawnedEntities;

        List<Particles.ParticleRef> particles;

		SceneManager sceneManager;

		/// <summary>
		/// Set by StartMicrogame before the script starts. When the minigame returns, Update pays
		/// out coins and items and leaves to the overworld instead of running the ticket count-up.
		/// </summary>
		bool isMicrogame;

		/// <summary>
		/// Non-null from StartScript until Update runs with this mode current again, which is how
		/// the returned results are noticed exactly once.
		/// </summary>
		LuaMiniGame minigame;

		public Game(Container parent, Map m, PointF zonePos = default, Scene scene = null, bool flip = false) : base(parent)
		{
			Console.WriteLine("Creating 'Game' mode");

            sceneManager = new SceneManager();

			baseMap = m;
			startScene = scene;

			Core.Random = new RNG(); // always be "random" even if user sets a seed

			// The instance is made for the active player type, so the map can hold entities
			// specific to that character.
			map = baseMap.MakeInstance(Core.GetActivePlayer());
			renderer = new GameRenderer()
			{
                Map = map,
				Background = baseMap.Background
			};
			arenaState = new ArenaState(map);
            // Searches from the origin with unlimited range, first for the active character's own
            // class and then for any player entity, so a map holding only a generic player spawn
            // still works.
            switch (Core.GetActivePlayer())
			{
				case PlayerType.Yuzu:
					player = (Player)(map.GetNearestPlayer<Yuzu>(0, 0, double.MaxValue) ?? map.GetNearestPlayer(0, 0, double.MaxValue));
					break;
				case PlayerType.Kiri:
					player = (Player)(map.GetNearestPlayer<Kiri>(0, 0, double.MaxValue) ?? map.GetNearestPlayer(0, 0, double.MaxValue));
					break;
				default:
					Console.WriteLine("Warning! Unknown player type in Game init for map.GetNearestPlayer");
					player = (Player)map.GetNearestPlayer(0, 0, double.MaxValue);
					break;
			}
			if (player == null) throw new NullReferenceException($"Missing player object in map '{baseMap.Filename ?? "<unknown>"}'");

			// An entry point only counts when a coordinate is positive, so an entry at exactly
			// (0,0) is treated as "no entry". For example, zonePos (4,7) places the player at
			// (4.5, 8), the bottom centre of that tile.
			if (zonePos.X > 0 || zonePos.Y > 0)
			{
				// initial zone pos is the tile the player is entering from
				// center the player on that tile
				player.Position = new Vector2(zonePos.X + 0.5, zonePos.Y + 1);
				// Z mirrors Y so that top-down maps, which test triggers against Z, see the new
				// position.
				player.Z = player.Y;

				// mark lanterns that are in the same tile as the player as checked
				foreach (var ent in map.Entities)
				{
					if (ent is StoneLantern lantern)
					{
						if (lantern.IsCheckpoint)
						{
							// The distance is compared squared, so this means within 0.1 tiles
							// without taking a square root.
							if ((lantern.Position - player.Position).LengthSquared() < 0.1 * 0.1)
							{
								lantern.MakeChecked();
							}
						}
					}
				}
			}

			if (flip)
			{
				player.Flip();
			}

            removeList = new List<Entity>();
			respawnList = new List<RespawnInfo>();
			spawnedEntities = new HashSet<Entity>();
			// The menu is the shared IngameMenu.Instance, so it is reset to drop any state left by
			// a previous Game.
			menu = IngameMenu.Instance;
			menu.Reset();
            Particles = new List<Particles.ParticleRef>();
		}

		public void StartMinigame(ArcadeRectMain.CursorPos type)
		{
			// Costs 10 coins, clamped so the total never goes negative. For example, 7 coins
			// become 0 and 25 become 15.
			Core.GameState.Coins = Math.Max(Core.GameState.Coins - 10, 0);
			Audio.PlaySound(AssetType.SfxCash, 2, 1);
			// Each cabinet maps to a bundled script and a single allowed achievement. A position
			// not listed here starts no script, after the charge and sound above have already
			// happened.
			switch (type)
			{
				case ArcadeRectMain.CursorPos.HauntedHeist:
					StartScript("heist.lua", false);
					if (minigame != null) minigame.AllowedAchievements = new List<string>() { "HAUNTED_HEIST_MASTER" };
					break;
				case ArcadeRectMain.CursorPos.BeetleDash:
					StartScript("beetledash.lua", false);
					if (minigame != null) minigame.AllowedAchievements = new List<string>() { "BEETLE_DASH_MASTER" };
					break;
				case ArcadeRectMain.CursorPos.Barkanoid:
					StartScript("barkanoid.lua", false);
					if (minigame != null) minigame.AllowedAchievements = new List<string>() { "BARKANOID_MASTER" };
					break;
				case ArcadeRectMain.CursorPos.TenguThump:
					StartScript("tenguthump.lua", false);
					if (minigame != null) minigame.AllowedAchievements = new List<string>() { "TENGU_THUMP_MASTER" };
					break;
                case ArcadeRectMain.CursorPos.MagmaMarathon:
                    StartScript("magmamarathon.lua", false);
                    if (minigame != null) minigame.AllowedAchievements = new List<string>() { "COLESLAW" };
                    break;
                case ArcadeRectMain.CursorPos.KappaQuest:
					StartScript("kappaquest.lua", false);
					if (minigame != null) minigame.AllowedAchievements = new List<string>() { "KAPPA_QUEST_MASTER" };
					break;
			}
		}

		public void StartMicrogame(MicrogameType type)
		{
            switch (type)
			{
				// isMicrogame must be set before StartScript, because Update reads it once the
				// pushed minigame mode returns.
				case MicrogameType.MemoryGame:
                    isMicrogame = true;
					StartScript("memory.lua", false);
					if (minigame != null) minigame.AllowedAchievements = new List<string>() { "MEMORY_FULL_CLEAR" };
					break;
				// The wheel sets no allowed-achievement list, so its minigame keeps whatever
				// default it has.
				case MicrogameType.WheelOfFortune:
                    isMicrogame = true;
		            StartScript("wheelfortune.lua", false);
					break;
			}
		}

		private void StartScript(string scriptName, bool userScript)
		{
			// A null name is a no-op; Start relies on this when no -script argument was given.
			if (scriptName == null) return;
			minigame = CreateMiniGame(scriptName, userScript);
			Parent.PushMode(new MiniGameMode(Parent, minigame), true);
		}

		/// <summary>
		/// Builds and loads a Lua minigame without starting it. A user script named "foo" resolves
		/// to UserScriptRoot/foo/script.lua with that folder as root, while a built-in "heist.lua"
		/// resolves to ContentRoot/heist.lua with ContentRoot as root.
		/// </summary>
		public static LuaMiniGame CreateMiniGame(string scriptName, bool userScript)
		{
			if (scriptName == null) return null;
			string root, path;
			if (userScript)
			{
				root = Platform.CombinePaths(Paths.UserScriptRoot, scriptName);
				path = Platform.CombinePaths(root, "script.lua");
			}
			else
			{
				root = Core.Content.ContentRoot;
				path = Platform.CombinePaths(root, scriptName);
			}
			string script;
			// Any read failure is swallowed and a null script is handed to LuaMiniGame, so a
			// missing file does not throw here.
			try
			{
				script = File.ReadAllText(path);
			}
			catch
			{
				script = null;
			}
			var minigame = new LuaMiniGame(script, scriptName, root, userScript);
			minigame.LoadResources();
			return minigame;
		}

		bool started;
		bool trackPlayerWhileDying; // if player death/revive has moved above minimum height that triggers camera tracking

        public override void Start()
		{
			started = true;
			Console.WriteLine("Starting 'Game' mode");
			// Both achievement checks compare the map name case-insensitively and unlock on every
			// entry into that map.
			if (Franca.StringHelper.CaseInsensitiveComparer.Equals("the-sewer-level", map.Parent.MapName))
			{
				Core.Achievements.Unlock(Achievement.GetAchievement("SEWER_LEVEL"));
			}

			if (Franca.StringHelper.CaseInsensitiveComparer.Equals("t-k5", map.Parent.MapName))
			{
				Core.Achievements.Unlock(Achievement.GetAchievement("CUTTING_EDGE_TECH"));
			}

			// Per-level achievement flags are cleared here, so anything that sets them during play
			// only counts for this level.
			Achievement.HitThisLevel = false;
			Achievement.SuperFoxThisLevel = false;

			// Takes one snapshot of the player's state. If a snapshot already exists for the same
			// character, it is kept; if it belongs to the other character, it is overwritten with
			// a warning.
			if (map.Parent.NoTempState)
			{
				bool isSet = Core.GameState.SavedTemporaryPlayerState.HasValue;
				bool isDiff = Core.GameState.SavedTemporaryPlayerState.HasValue && Core.GameState.SavedTemporaryPlayerState.Value != Core.GetActivePlayer();
				if (!isSet || isDiff)
				{
					if (isDiff)
					{
						Console.WriteLine($"Warning! Saving temporary state for player type '{Core.GetActivePlayer()}' but there was already saved state belonging to another player type!");
					}
					Console.WriteLine($"Saving temporary state for player due to 'noTempState' map property");
					Core.GameState.SavePlayerState();
				}
			}
			// Restarts the custom clock that Update advances only while the player has control.
			Time.ResetCustom("AITime");

			// In the town, the merchant and wagon stay hidden until the met-merchant flag for the
			// active character is set.
			if (map.Parent.CustomIndicator == "Town")
			{
				if (!Core.GameState.Flags.Contains(CatMerchant.GetMetMerchantFlag(Core.GetActivePlayer())))
				{
					foreach (var ent in map.Entities)
					{
						if (ent is CatMerchant merchant)
						{
							merchant.Visible = false;
						}
						else if (ent is CatWagon wagon)
						{
							wagon.Visible = false;
						}
					}
				}
			}

			string actor = Core.GameState.ActivePlayer.ToString();
			// If an entity registered under the actor's name is already a Player, it takes over
			// from the map's spawn-point entity; otherwise a new player entity is built from the
			// spawn point.
			Entity entMatch = Character.GetEntity(actor, false);
			if (!(entMatch is Player plyrMatch))
			{
				// didn't exist, create from default/start point (which was setup in init)
				var oldPlayer = player;
				// The spawn entity is removed before its replacement is added, so the map never
				// holds two player entities for this character.
				map.Entities.Remove(player);
				player = Player.MakePlayerEntity(player, Core.GameState.ActivePlayer);
				player.Map = map;
				player.Mirror = oldPlayer.Mirror;
				map.Entities.Add(player);
			}
			else
			{
				// kinda jank, but copy the "real" player data over to the spawn point entity
				// this way any camera offsets set in the scene will be maintained
				player.IsPlayer = false;
				player = plyrMatch;
				player.IsPlayer = true;
			}

			// Both the no-temp-state maps and RestartRoom start from the default player state
			// instead of the carried-over one.
			if (map.Parent.NoTempState || ResetPlayerState)
			{
				Core.GameState.ActiveState.SetToDefault(player);
			}

			// Applies the saved form only after the final player entity is chosen; doing it
			// earlier would change the spawn-point entity that was just replaced.
			player.ChangeState(Core.GameState.Player, true);
			player.ActorName = actor;
			// Physics is initialised before the minion and vehicle join, and reset again after
			// them.
			Physics.Init(map);

			// Kiri's clone is added directly to the map here, unlike the queued spawns used during
			// Update.
			if (player is Kiri kiri)
			{
				var clone = kiri.SpawnMinion(true);
				if (clone != null)
				{
					map.Entities.Add(clone);
				}
			}

			GC.Collect();

			// cat vehicle
			if (Core.GameState.PlayerVehicle.Create() is Entity entVehicle)
			{
				entVehicle.Map = player.Map;
				player.EnterVehicle(entVehicle);
				if (player.VehicleType == VehicleType.Bootie)
				{
					Achievement.UBootLevels.Add(map.Parent.MapName);
				}
			}

			Physics.Reset();

			startedTime = Time.Game;

			SpeedrunHelper.State.GameStarted = 1;

			// Triggers are checked immediately only when there is no opening scene; otherwise
			// their first check is at the end of the first Update.
			if (startScene == null)
			{
				DoTriggerAreas();
			}

			if (startScene != null)
			{
				StartScene(startScene);
			}

			// immune to first timescale update
			renderer.Camera.Update(player);

			// Each active layer's script is run once with zero elapsed time before play begins.
			foreach (var layer in map.ActiveLayers)
			{
				if (layer.Runtime != null)
				{
					layer.Runtime.Run(layer.Script, TimeSpan.Zero);
				}
			}

			// test main func of user script
			bool userScript = true;
			string name = null;
			List<string> args = CommandLineArguments.Parse();
			// Looks for a "-script NAME" pair and uses the first one found. A trailing "-script"
			// with no value is ignored, leaving name null so StartScript does nothing.
			for (int i=0; i < args.Count; i++)
			{
				if (Franca.StringHelper.CaseInsensitiveComparer.Equals(args[i], "-script") && i < args.Count - 1)
				{
					name = args[i + 1];
					break;
				}
			}
			StartScript(name, userScript);
		}

		private void DoTriggerAreas()
		{
			// Dying or dead players never fire triggers.
			if (player.Dying || player.Dead) return;

			var items = map.SpecialAreas;
			int i = items.Count - 1;
			Trigger trigger;
			// Side-view maps test half a tile above the player's Y; top-down maps test the depth
			// coordinate instead.
			double checkPos = map.Parent.Topdown ? player.Z : (player.Y - 0.5);
			// Walks the special areas from the last index downward through the ref index.
			// RemoveAt(i + 1) relies on the lookup leaving i one below the returned area, and
			// removing at or above i leaves the entries still to be visited unshifted.
			while ((trigger = map.GetSpecialArea<Trigger>(player.X, checkPos, true, ref i)) != null)
			{
				if (trigger.Activate(this, map, player))
				{
					// if we returned true it's a one-time only trigger, so remove it from the list
					map.SpecialAreas.RemoveAt(i + 1);
				}
			}
		}

		public void StartScene(Scene scene)
		{
			// A missing manager or a null scene is logged and ignored. An active scene is
			// replaced, with a warning that names both types.
			if (sceneManager == null)
			{
				Console.WriteLine($"Warning! Tried to start scene in map '{map.Parent.MapName}' but sceneManager was null");
				return;
			}
			if (scene == null)
			{
				Console.WriteLine($"Warning! Tried to start null scene in map '{map.Parent.MapName}'");
				return;
			}
			if (sceneManager.Active)
			{
				string curSceneName = sceneManager.CurrentScene != null ? sceneManager.CurrentScene.GetType().Name : "<null>";
				Console.WriteLine($"Warning! Overwriting active scene of type '{curSceneName}' with type '{scene.GetType().Name}' in map '{map.Parent.MapName}'");
			}
			sceneManager.StartScene(scene);
		}

		public override void Stop()
		{
            // A running minigame is exited and dropped, so Update never applies its results after
            // this mode has stopped.
            if (minigame != null)
            {
                minigame.Exit();
                minigame = null;
            }

			if (RestoreNonCutscenePlayerState)
			{
                SceneManager.RestoreNonCutsceneState(map, false);
				Console.WriteLine($"Restoring player state");
			}
		}

		/// <summary>
		/// Spawn an entity in the current level
		/// </summary>
		/// <param name="ent"></param>
		public void SpawnEntity(Entity ent)
		{
			// Queued only. Update adds it to the map and activates it during its spawn pass.
			spawnedEntities.Add(ent);
		}

		public void Zone(ZoneDestination z, Transition transition)
		{
			// An unknown destination is logged and this mode stays as it is.
			var map = Assets.GetMap(z);
			if (map == null)
			{
				Console.WriteLine("Invalid null zoneTo, in map '{0}'", baseMap.MapName ?? "?");
				return;
			}
			// The player stays invulnerable for the rest of this mode, so nothing can kill them
			// while the transition plays.
			player.Invulnerable = true;
			if (transition != null)
			{
				Transition = transition;
			}

			var scene = Scene.FromName(z.SceneName);
			// PrepScene takes the scene by reference and may replace it before it is handed to the
			// new Game.
			Scene.PrepScene(ref scene, z.SceneName ?? "");
			Parent.ChangeMode(new Game(Parent, map, z.Position, scene, z.Flip));
		}

		public bool TryUse(InventoryItems type, InventoryItemProps props)
		{
            // Fails without a live player. Otherwise the item's own OnUse decides the result; the
            // item type argument is not consulted.
            if (player == null || player.Dead || player.Dying) return false;
            return props.OnUse(player);
        }

		#region Input

		public override bool Move(InputDirection dir, bool held, GameInput e)
		{
			// Every handler marks input for this frame; NewFrame clears the mark.
			HasInputThisFrame = true;
			// The scene manager sees each press first; when it consumes the press, the player does
			// not move.
			if (sceneManager.Move(dir, held, e)) return true; // skip cutscene

			// Input is swallowed, not passed on, while paused, in a menu or without control. Every
			// handler returns true in all paths.
			if (paused || menu.InMenu() || !PlayerControl) return true;

			player.Move(dir, held);

			// Crouch on Down and enter on Up exist only in side-view maps; top-down maps use the
			// direction for movement alone.
			if (!map.Parent.Topdown)
			{
				if (dir == InputDirection.Down)
				{
					player.Crouch(held);
				}

				if (dir == InputDirection.Up)
				{
					player.Enter(held);
				}
			}
			return true;
		}

		public override bool MainButton(bool held, GameInput e)
		{
			HasInputThisFrame = true;
			if (sceneManager.MainButton(held, e)) return true; // skip cutscene

			if (paused || menu.InMenu() || !PlayerControl) return true;

			player.Jump(held, JumpStyle.Default);
			return true;
		}

		public override bool AltButton(bool held, GameInput e)
		{
			HasInputThisFrame = true;
			if (sceneManager.AltButton(held, e)) return true; // skip cutscene

			// Handlers for player actions also block while paused. BackButton and StartButton skip
			// that check so they can unpause.
			if (paused || menu.InMenu() || !PlayerControl) return true;

			double min = double.MaxValue;
			Entity interact = null;

			// look for closest interact-able object first
			if (player.OnGround && !held)
			{
				foreach (var entity in map.Entities)
				{
					if (!entity.Dialog.IsNullOrEmpty() && !entity.Dying && entity.Visible)
					{
						double dist = Math.Abs(player.X - entity.X);
						if (dist < InteractDistX && Math.Abs(player.Y - entity.Y) < InteractDistY)
						{
							if (min > dist)
							{
								min = dist;
								interact = entity;
							}
						}
					}
				}
			}

			string dialog = interact != null ? interact.Dialog : null;
			var dialogScene = Scene.FromName(dialog);
			if (dialogScene != null)
			{
				// set up the dialog scene to point to the entity-owner of the dialog if needed
				if (dialogScene is SimpleDialog dialogIRL)
				{
					dialogIRL.DialogEntity = interact;
				}
				// PrepScene can null the scene to cancel it; the press is then consumed without
				// falling through to grab or attack.
				Scene.PrepScene(ref dialogScene, dialog);

				if (dialogScene == null)
				{
					// cancelled
					return true;
				}

				// The player turns toward the speaker before the dialog scene starts.
				player.Face(interact);
				StartScene(dialogScene);
				return true;
			}
			else
			{
                // put up, grab, and run
                player.Pickup(held);
				player.Run();
				player.Attack(held);
			}

			return true;
		}

		public override bool SpecialButton(bool held, GameInput e)
		{
			HasInputThisFrame = true;
			if (sceneManager.SpecialButton(held, e)) return true; // skip cutscene

			if (paused || menu.InMenu() || !PlayerControl) return true;

			player.Special(held);
			return true;
		}

		public override bool BackButton(GameInput e, bool held)
		{
			HasInputThisFrame = true;
			if (sceneManager.BackButton(e, held)) return true; // skip cutscene

			// Back is not blocked by pause. On release-free presses it either unpauses and resumes
			// music, or opens the root menu with the exit option unless the map sets NoMenuExit.
			if (menu.InMenu() || !PlayerControl) return true;

			if (!held)
			{
				if (paused)
				{
					paused = false;
					Audio.ResumeMusic();
				}
				else
				{
					menu.OpenRootMenu(map == null || map.Parent == null || !map.Parent.NoMenuExit);
				}
			}
			return true;
		}

		public override bool StartButton(GameInput e)
		{
			HasInputThisFrame = true;
			if (sceneManager.StartButton(e)) return true; // skip cutscene

			// Start also ignores the pause flag, since it is the key that toggles pause on maps
			// without an in-level inventory.
			if (!PlayerControl) return true;

			if (menu.InMenu())
			{
				// hacky workaround for escaping the inventory with the same key that opened it
				if (menu.Current != null && menu.Current.ChildWindow is InventoryWindow)
				{
					// the KeyUp event triggers the Cancel event when the input that launched the menu overlaps with MENU
					bool cancel = Core.ControllerType == ControllerType.Keyboard ? KbBindings.InputOverlapsWithCategory(e, BindCategory.Menu) : GpBindings.InputOverlapsWithCategory(e, BindCategory.Menu);
					if (!cancel)
					{
						menu.Cancel(e);
					}
				}
			}
			else
			{
				// On inventory maps, Start opens the inventory anchored at the player's screen
				// position; on other maps it toggles pause, pausing music and playing a sound on
				// the way in.
				if (Core.HasInLevelInventory(map))
				{
					var pos = player == null ? Vector2.Zero : renderer.GetRenderPosition(player);
					menu.OpenInventory(pos);
				}
				else
				{
					paused = !paused;
					if (paused)
					{
						Audio.PauseMusic();
						Audio.PlaySound(AssetType.SfxPause, 1);
					}
					else
					{
						Audio.ResumeMusic();
					}
				}
			}

			return true;
		}

		public override bool Navigate(InputDirection dir, GameInput e)
		{
			HasInputThisFrame = true;
			if (sceneManager.Navigate(dir, e)) return true; // skip cutscene

			// Navigate, Accept, Cancel and MenuSpecial only drive the menu; outside a menu they do
			// nothing for the player.
			if (!menu.InMenu() && !PlayerControl) return true;

			if (menu.InMenu())
			{
				menu.Move(dir, e);
			}
			return true;
		}

		public override bool Accept(GameInput e)
		{
			HasInputThisFrame = true;
			if (sceneManager.Accept(e)) return true; // skip cutscene

			if (!menu.InMenu() && !PlayerControl) return true;

			if (menu.InMenu())
			{
				menu.Accept(e);
			}
			return true;
		}

		public override bool OpenUrl(InputDevice device, GameInput e)
		{
			HasInputThisFrame = true;
			if (sceneManager.OpenUrl(device, e)) return true; // skip cutscene

			// Apart from the scene manager, this handler takes no action and always reports the
			// input as handled.
			if (!menu.InMenu())
			{
				if (!PlayerControl) return true;
			}

			return true;
		}

		/// <summary>
		/// Set by a fresh Cancel press and cleared when Died starts. Died polls it to cut short its
		/// waits and the death sound.
		/// </summary>
		bool deathSkip;
		/// <summary>
		/// Set once Died commits to leaving the level, so Update does not start another death
		/// coroutine during the final frames.
		/// </summary>
		bool changingModesFromDeath;

		public override bool Cancel(GameInput e)
		{
			HasInputThisFrame = true;
			if (sceneManager.Cancel(e)) return true; // skip cutscene

			// Set before the control check on purpose: while the death coroutine runs,
			// PlayerControl is false and the check below returns early.
			if (!e.IsHeld())
			{
				deathSkip = true;
			}

			if (!menu.InMenu() && !PlayerControl) return true;

			if (menu.InMenu())
			{
				menu.Cancel(e);
			}
			return true;
		}

		public override bool MenuSpecial(GameInput e)
		{
			HasInputThisFrame = true;
			if (sceneManager.MenuSpecial(e)) return true; // skip cutscene

			if (!menu.InMenu() && !PlayerControl) return true;

			if (menu.InMenu())
			{
				menu.Special(e);
			}
			return true;
		}

		public void OpenCloseDebugMenu(GameInput e)
		{
            // Blocked during scenes and without control. Opening is deferred through openWindow
            // and happens in the next Update after the menu has updated.
            if (!PlayerControl || sceneManager.Active) return;

            if (menu.InMenu())
            {
                // hacky workaround for escaping the debug menu with the same key that opened it
                if (menu.Current != null && menu.Current.ChildWindow is DebugWindow)
                {
                    // the KeyUp event triggers the Cancel event when the input that launched the menu overlaps with MENU
                    bool cancel = Core.ControllerType == ControllerType.Keyboard ? KbBindings.InputOverlapsWithCategory(e, BindCategory.Menu) : GpBindings.InputOverlapsWithCategory(e, BindCategory.Menu);
                    if (!cancel)
                    {
                        menu.Cancel(e);
                    }
                }
            }
            else
            {
                openWindow = WindowOpenType.Debug;
            }
        }

		/// <summary>
		/// A window requested by a handler or a public call. Update opens it once, after
		/// menu.Update, and then resets it to None.
		/// </summary>
		WindowOpenType openWindow;

		enum WindowOpenType
		{
			None,
			Shop,
			Arcade,
			Debug,
		}

		public void OpenShopMenu()
		{
			openWindow = WindowOpenType.Shop;
		}

		public void OpenArcadeMenu()
		{
			openWindow = WindowOpenType.Arcade;
		}

		public void ConvertTickets()
		{
			// Ten tickets buy one coin and the remainder stays; 37 tickets give 3 coins and leave
			// 7. Below 10 tickets nothing happens and no sound plays.
			int convert = Core.GameState.Tickets / 10;
			if (convert > 0)
			{
				Audio.PlaySound(AssetType.SfxCash, 2, 1);
				// Cancels any running count-up so the HUD shows the new total right away.
				fromTickets = -1;
				Core.GameState.Coins += convert;
				Core.GameState.Tickets = Calc.Mod(Core.GameState.Tickets, 10);
			}
		}

		#endregion

		#region IModeWithInventory

		public void Embiggen()
		{
			// has no effect
		}

		public void Ensmallen()
		{
			if (player != null)
			{
				// Drops the player one power level; a null player is ignored.
				player.PowerDown(1.0);
			}
		}

		public void Emfisten()
		{
			// Only Yuzu can take the super fox form; for Kiri this does nothing.
			if (player is Yuzu yuzu)
			{
				yuzu.PowerUp(PlayerState.YuzuSuperFox);
			}
		}

		public void KillPlayer()
		{
			if (player != null)
			{
				player.Die();
			}
		}

		public void Enshorken()
		{
			if (player != null)
			{
				// Steps the current form through a fixed cycle per character: Yuzu goes Fox,
				// Default, Armor, Dragon, Bird, Earth, Shark, Snow, back to Fox, and Kiri goes
				// Default, Stealth, Snorkel. A form outside the cycle is left unchanged and no
				// change is made.
				var nextState = Core.GameState.Player;
				switch (nextState)
				{
					case PlayerState.YuzuFox:
						nextState = PlayerState.YuzuDefault;
						break;
					case PlayerState.YuzuDefault:
						nextState = PlayerState.YuzuArmor;
						break;
					case PlayerState.YuzuArmor:
						nextState = PlayerState.YuzuDragon;
						break;
					case PlayerState.YuzuDragon:
						nextState = PlayerState.YuzuBird;
						break;
					case PlayerState.YuzuBird:
						nextState = PlayerState.YuzuEarth;
						break;
					case PlayerState.YuzuEarth:
						nextState = PlayerState.YuzuShark;
						break;
					case PlayerState.YuzuShark:
						nextState = PlayerState.YuzuSnow;
						break;
					case PlayerState.YuzuSnow:
						nextState = PlayerState.YuzuFox;
						break;
					case PlayerState.KiriDefault:
						nextState = PlayerState.KiriStealth;
						break;
					case PlayerState.KiriStealth:
						nextState = PlayerState.KiriSnorkel;
						break;
					case PlayerState.KiriSnorkel:
						nextState = PlayerState.KiriDefault;
						break;
				}
				if (nextState != Core.GameState.Player)
				{
					player.ChangeState(nextState, true);
				}
			}
		}

		#endregion

		public override TimeSpan GetElapsedGameTime(TimeSpan elapsed)
		{
			// Game always ticks even when not focused
			// Which is great, but we need to make an exception for pausing, teleport effects, etc

			if (paused || player == null || menu.InMenu() || player.Dying || player.Dead)
			{
				return TimeSpan.Zero;
			}
			else if (player.PoweringUpDown)
			{
				return TimeSpan.Zero;
			}
			else
			{
				// Otherwise time is scaled by the player's slowdown; with TimeSlow 0.25 a 16 ms
				// frame becomes 12 ms.
				return elapsed.Multiply(1 - player.TimeSlow);
			}
		}

		void PlayMusic()
		{
			// When silenced or in a menu, playingMusic stays false, so Update keeps trying each
			// frame until music can start.
			if (Silence) return;
			if (menu.InMenu()) return;
			PlayMusic(map);
			// Super music is layered on the base map track when the player is already super.
			if (player.IsSuper)
			{
				Player.PlaySuperMusic(this);
			}
			OnPlayMusic();
		}

		public override void OnPlayMusic()
		{
			playingMusic = true;
		}

		public void ResetMusic()
		{
			// Clears the flag so the next Update restarts the map's music.
			playingMusic = false;
			Audio.StopAllMusic();
		}

		public static void PlayMusic(MapInstance map)
		{
			var music = map.Parent.Music;
			// A map without music stops all tracks instead of leaving the previous level's music
			// playing.
			if (music == null)
			{
				Console.WriteLine("No music for map '" + map.Parent.MapName + "', stopping music");
				Audio.StopAllMusic();
			}
			else
			{
				Console.WriteLine("Playing music '" + music.Name + "' for map '" + map.Parent.MapName + "'");
				Audio.PlayMusic(music, true, MusicTag.Base);
			}
		}

		public void EnterDoorGame(Door door)
		{
			if (door == null) return;

			// An index of 0 or below means the door game has not begun: the first door picks the
			// prize door, records the choice and plays the opening scene.
			if (CurrentDoorGameIndex <= 0)
			{
                DoorGameInit();
				CurrentDoorGameIndex = door.DoorGameIndex;
                // first door does tutorial
				StartScene(new MicrogameMontyHallDoorOpen());
            }
            else
			{
                CurrentDoorGameIndex = door.DoorGameIndex;
                // on entering a door for any subsequent door, just open the other two with sound and spawn prizes

				if (arenaState != null)
				{
					// On the follow-up door, the arena reward chest gets the prize type for the
					// winning door and a coin otherwise; only a non-coin prize unlocks the
					// achievement.
					var chest = arenaState.GetRewardChest();
					if (chest != null)
					{
						// is winner door
						if (door.DoorGamePrize)
						{
							chest.SpawnType = GetDoorGamePrize();
						}
						// is not winner door
						else
						{
							chest.SpawnType = "coin";
						}

						arenaState.DoorPrizeChosen = true;	

                        if (chest.SpawnType != "coin")
						{
							Core.Achievements.Unlock(Achievement.GetAchievement("MONTY_HALL"));
						}
                    }
                }

                // Opens every door-game door without individual sounds; doors already open are
                // skipped by OpenDoorGameDoor, and one shared sound plays.
                foreach (var otherDoor in GetDoorGameDoors())
				{
					OpenDoorGameDoor(otherDoor, false);
				}
				Audio.PlaySound(AssetType.SfxDoorOpen, 1);
			}
        }

		string GetDoorGamePrize()
		{
			// Falls back to world index 1 when there is no game state or current overworld.
			return MontyHallGame.GetPrize(Core.GetActivePlayer(), Core.GameState != null && Core.GameState.CurrentOverworld != null ? Core.GameState.CurrentOverworld.WorldIndex : 1);
        }

		private void OpenDoorGameDoor(Door door, bool playSfx)
		{
			// Already open doors are skipped, so no door spawns a second prize.
			if (door == null || door.IsOpen) return;
			
			door.ForceOpen(playSfx);

			Entity spawn;
            try
            {
                // The reward appears 2.5 tiles above the door's position. The prize door spawns
                // the prize entity type; other doors spawn a plain coin.
                var pos = new Vector2(door.X, door.Y - 2.5);
                spawn = door.DoorGamePrize ? TiledMapReader.CreateEntityFromType(GetDoorGamePrize(), JVal.Null, pos, map.MakeEntID()) : new Coin(map.MakeEntID(), JVal.Null, pos);
            } catch (Exception ex)
			{
				// uh oh, entity type was probably wrong
				return;
			}
			if (spawn != null)
			{
				// Prize power-ups are marked as icons so the player is not granted a form change
				// on contact.
				if (spawn is PowerUp power)
				{
					// don't also give player the power-up if they're not in the correct state!
					power.IsIcon = true;
				}

                // spawn in front of door
                spawn.DrawOrder = RalsaFen.Sprites.SpriteDrawOrder.BeforePlayer;
				// Both flags keep the reward inactive both on spawn and when it later comes on
				// screen.
				spawn.DoNotActivateWhenSpawned = true;
				spawn.DoNotAutoActivate = true;
				Core.SpawnEntity(spawn);
            }
		}

		private List<Door> GetDoorGameDoors()
		{
			// Collects only doors with a positive game index and sorts them by that index, so a
			// given layout always lists the doors in the same order.
			List<Door> doors = new List<Door>(3);
			foreach (var ent in this.map.Entities)
			{
				if (ent is Door door && door.DoorGameIndex > 0)
				{
                    doors.Add(door);
                }
            }
			doors.Sort(delegate (Door a, Door b) { return a.DoorGameIndex.CompareTo(b.DoorGameIndex); });
			return doors;
        }

		public void DoorGameInit()
		{
			// pick a RNG based on what it seems is unique aspects of this save file, and do a 1/3 choice
			int seed = Core.GameState.GameFileHash;
			seed += Core.GameState.CurrentOverworld.WorldIndex * 17;
			seed ^= Core.GameState.ActivePlayer.ToString().GetUniqueHash();
			seed += Core.GameState.GetWorldIndicatorString().GetUniqueHash() * 1595071;
			doorGameRandom = new RNG(seed);

			var doors = GetDoorGameDoors();
			if (doors.Count == 0) return;
			// Picks one door uniformly; with three doors each has a one-in-three chance. No doors
			// means no prize is marked.
			int choice = doorGameRandom.Next(doors.Count);
			doors[choice].DoorGamePrize = true;
        }

		public void DoorGameReveal()
		{
			// gotta find a door other than one already chosen or a win
			var doors = GetDoorGameDoors();
			// Iterates backward so RemoveAt does not skip the next door. It removes the player's
			// chosen door and the prize door; for example, with doors 1 to 3, choice 1 and prize
			// 3, door 2 is opened.
			for (int i = doors.Count - 1; i >= 0; i--)
			{
				var door = doors[i];
				if (door.DoorGameIndex == CurrentDoorGameIndex || door.DoorGamePrize)
				{
					doors.RemoveAt(i);
				}
			}
			if (doors.Count == 0) return;

			int choice = doorGameRandom != null ? doorGameRandom.Next(doors.Count) : 0;
			var chosen = doors[choice];
			this.OpenDoorGameDoor(chosen, true);
		}

		public void RestartRoom()
		{
			// Converts the checkpoint back into an entry tile, undoing the constructor's +0.5 and
			// +1. A checkpoint at (6.5, 10) gives entry (6, 9). The player state is reset to
			// default.
			Parent.ChangeMode(new Game(Parent, baseMap, new PointF(map.Checkpoint.X - 0.5, map.Checkpoint.Y - 1), null) { ResetPlayerState = true });
        }

        public override void NewFrame()
		{
            HasInputThisFrame = false;
            // Only when a physics tick will run this frame are crouch (for entities on the ground
            // or in liquid) and wall-slide cleared, so frames without a tick keep the previous
            // values.
            if (Physics.WillHavePhysicsTick(physicsAccumulator, Time.GameElapsed))
			{
				foreach (var ent in map.Entities)
				{
					if (ent.OnGround || (!ent.OnGround && ent.InLiquid))
					{
						ent.IsCrouched = false;
					}
					ent.WallSlideDirection = 0;
				}
			}
			player?.NewFrame();
		}

		public void ExitToOverworld(bool clearCurrentLevel)
		{
            if (clearCurrentLevel)
			{
				Core.GameState.CurrentOverworld.ClearCurrent();
            }
			Core.Container.EnterOverworld();
		}

		#region ModeMethods

		public override void Update()
		{
			// Results are read only once the minigame mode has been popped and this mode is
			// current again.
			if (minigame != null && Core.CurrentMode == this)
			{
				if (isMicrogame)
				{
					// Negative coin awards are ignored and unknown item names are skipped. A
					// microgame always ends by clearing the current level and returning to the
					// overworld.
					Core.GameState.Coins += Math.Max(0, minigame.CoinsAwarded);
                        if (Core.GameState != null && Core.GameState.Inventory != null && minigame.ItemsAwarded != null)
                        {
                            foreach (var itemStr in minigame.ItemsAwarded)
                            {
                                var item = itemStr.FromStringCached(InventoryItems.None);
                                if (item != InventoryItems.None)
                                {
                                    Core.GameState.Inventory.Add(item);
                                }
							}
                        }
					ExitToOverworld(true);
				}
				else if (minigame.Tickets > 0)
				{
					fromTickets = Core.GameState.Tickets;
					Core.GameState.Tickets += minigame.Tickets;
					ticketTime = TimeSpan.Zero;
					ticketLastSoundTime = TimeSpan.Zero;
					fromScore = minigame.Score;
					// The count-up lasts the larger of tickets and score in milliseconds, capped
					// at 2.5 s; 40 tickets with score 1200 give 1.2 s.
					ticketDuration = TimeSpan.FromMilliseconds(Math.Min(2500, System.Math.Max(minigame.Tickets, minigame.Score)));
				}
				// Cleared so these results are applied once. If popping to the shop tag leaves no
				// music, the flag drops so PlayMusic restarts the map track.
				minigame = null;
				Audio.PopMusicTo(MusicTag.Shop);
				if (Audio.MusicCount == 0)
				{
					playingMusic = false;
				}
			}

			// The ticket total shows only on the arcade map; elsewhere -1 is sent to the renderer.
			int hudTickets = Franca.StringHelper.CaseInsensitiveComparer.Equals(Map.Parent.MapName, "arcade") ? Core.GameState.Tickets : -1;
			int hudScore = -1;
			if (fromTickets >= 0)
			{
				ticketTime += Time.GameElapsed;
				double alpha = Calc.Alpha(ticketTime, ticketDuration);
				int oldTicket = curTickets;
				int oldScore = curScore;
				// Tickets rise with flooring while the score drains with ceiling. From 100 to 140
				// tickets and 1200 score at alpha 0.5, the HUD shows 120 and 600.
				hudTickets = curTickets = Calc.Floor(Calc.Lerp(fromTickets, Core.GameState.Tickets, alpha));
				hudScore = curScore = Calc.Ceiling(Calc.Lerp(fromScore, 0, alpha));
				if (curTickets != oldTicket || curScore != oldScore)
				{
					if (Time.Game - ticketLastSoundTime >= TimeSpan.FromSeconds(0.075))
					{
						Audio.PlaySound(AssetType.SfxTick, 1);
						ticketLastSoundTime = Time.Game;
					}
				}

				if (alpha >= 1)
				{
					fromTickets = -1;
				}
			}

            renderer.Tickets = hudTickets;
			renderer.TicketScore = hudScore;

			// resume music that ran out when going out of focus, 
			// or if a collision caused this map to restore music in the middle of playing
			if (!playingMusic)
			{
                PlayMusic();
			}

			// Compares with last frame's value, so the base track is restored once, on the frame
			// super music stops applying.
			bool isSuperMusic = player != null && player.IsSuper && !Core.GameState.Super.SuperFoxSlow;
			if (!isSuperMusic && wasSuperMusic)
			{
				Audio.PopMusicTo(MusicTag.Base);
			}
			wasSuperMusic = isSuperMusic;

			// The arena runs only with no active scene and no mode change pending.
			if (arenaState != null && !sceneManager.Active && Parent.NextMode == null)
			{
				arenaState.Start();
				arenaState.TryBeat();
			}

			// Screen tile columns used below to deactivate entities that left the view.
			renderer.GetScreenTiles(out int xMin, out int xMax, out _, out _);

            // stop scenes when transitioning out too
			if (Transition == null || !Transition.Transitioning)
			{
				sceneManager.Update();
			}

			menu.Update();
			// Requested windows open here, after menu.Update, and the request is cleared.
			if (openWindow != WindowOpenType.None)
			{
				switch (openWindow)
				{
					case WindowOpenType.Shop:
						menu.OpenShop();
						break;
					case WindowOpenType.Arcade:
						menu.OpenArcade();
						break;
					case WindowOpenType.Debug:
						menu.OpenDebugWindow();
						break;
				}
				openWindow = WindowOpenType.None;
			}

			// A paused game still updates while a menu is open.
			if (!paused || menu.InMenu())
			{
				// special coroutine running stuff
				if (levelEndRoutine != null)
				{
					if (levelEndRoutine.Status != CoStatus.Done)
					{
						if (levelEndRoutine.Resume().Status == CoStatus.Done)
						{
							levelEndRoutine = null;
						}
					}
				}

				// A dying player who cannot be revived freezes the world: only the player updates.
				// With a revive available, entities keep running.
				bool dyingWithoutRevive = player.Dying && !CanArcadeRevive;

				if (!player.PoweringUpDown && !dyingWithoutRevive)
				{
					player.ProcessAggregateInput();

                    if (PlayerControl)
					{
						Time.UpdateCustom("AITime", Time.GameElapsed);

						// run entities AI only when level hasn't ended
						foreach (var entity in map.Entities)
						{
							// Read as (first pass and level-start entity) or (inactive,
							// auto-activatable and within the on-screen margins). Activating one
							// member of an activation group also activates the group's other
							// inactive members.
							if (!autoActivatedEntities && entity.ActivateOnLevelStart ||
								(!entity.Activated && !entity.DoNotAutoActivate && Entity.IsOnScreen(entity, 2, 4)))
							{
								entity.Activate();
								if (!entity.ActivationGroup.IsNull)
								{
									foreach (var otherEntity in map.Entities)
									{
										if (otherEntity != entity && !otherEntity.Activated && otherEntity.ActivationGroup == entity.ActivationGroup)
										{
											otherEntity.Activate();
                                        }
									}
								}
							}

							if (entity.Activated && entity.DeactivateIfNotNearby)
							{
								// Entities that opted in are deactivated once their X leaves the
								// visible column range.
								if (entity.X < xMin || entity.X >= xMax)
								{
									entity.Deactivate();
								}
							}

							if (!entity.Dying)
							{
								entity.TickAI();
							}
						}

						autoActivatedEntities = true;
					}
					else
					{
						// Without control, entities already active keep thinking, but nothing new
						// is activated.
						foreach (var entity in map.Entities)
						{
							if (!entity.Dying)
							{
								entity.TickAI();
							}
						}
					}

					BonkSound bonk = BonkSound.None;
					// Physics reports at most one bonk kind per frame; a rock smash plays both
					// sounds.
					Physics.Resolve(map, ref physicsAccumulator, ref bonk);
					switch (bonk)
					{
						case BonkSound.Default:
							Audio.PlaySound(AssetType.SfxBounce, 1);
							break;
						case BonkSound.RockSmash:
							Audio.PlaySound(AssetType.SfxRockSmash, 1);
							Audio.PlaySound(AssetType.SfxBounce, 1);
							break;
					}
					Entity.UpdateLightingState(map.Entities);

					foreach (var entity in map.Entities)
					{
						entity.Update();

						// Stomp sound is played whenever an enemy or boss dies by _any_ means
						if (entity.Dying && !entity.Dead && !entity.DeathAudioPlayed && !(entity is Player) && !(entity is IProjectile))
						{
							Audio.PlaySound(AssetType.SfxStomp, 1);
							entity.DeathAudioPlayed = true;
						}
					}
				}
				else
				{
                    player.Update();
				}

				if (Transition != null && Transition.Transitioning)
				{
					if (!Transition.Update())
					{
						Transition = null;
					}
				}

				removeList.Clear();
				// Entities are queued for removal for one of these reasons: respawnable and off
				// screen, dead, a bouncing shell beyond the wider margin, temporary and off
				// screen, or below the kill plane, which also calls Die. The off-screen cases skip
				// entities above the map top or being carried.
				for (int i = 0; i < map.Entities.Count; i++)
				{
					var ent = map.Entities[i];
					if (ent.Respawns && ent.Activated && !Entity.IsOnScreen(ent, 2, 4) && ent.Y > 0 && ent.CarriedByEntity == null)
					{
						removeList.Add(ent);
						continue;
					}
					else if (ent.Dead)
					{
						removeList.Add(ent);
						continue;
					}

					if (ent is IShellEntity shellEnt && shellEnt.ShellState.Bouncing)
					{
						if (!Entity.IsOnScreen(ent, 4, 4) && !shellEnt.ShellState.DoNotAutoDespawn)
						{
							// despawn bouncing shell if it's off-screen
							removeList.Add(ent);
							continue;
						}
					}
					
					if (ent.IsTemporary && !Entity.IsOnScreen(ent, 2, 4) && ent.Y > 0 && ent.CarriedByEntity == null)
					{
						removeList.Add(ent);
						continue;
					}

					if (ent.Y >= map.Height + map.KillPlaneOffset && ent.CanBeKilled)
					{
						ent.Die();
						removeList.Add(ent);
						continue;
					}
				}

				foreach (var ent in removeList)
				{
					// The active player entity is never removed. Others are flagged, taken off the
					// map and returned to the pool unless opted out; respawners leave a clone with
					// either an absolute due time or null.
					if (!(ent is Player && ((Player)ent).IsPlayer))
					{
						ent.IsRemoved = true;
						map.Entities.Remove(ent);
						if (!ent.DoNotReturnToPool)
						{
							EntityPool.Return(ent.GetType(), ent);
						}
						if (ent.Respawns)
						{
							// time based respawn
							var respawnDelay = ent.GetRespawnTime();
							respawnList.Add(new RespawnInfo(respawnDelay == null ? (TimeSpan?)null : Time.Game + respawnDelay.Value, ent.Clone()));
							Console.WriteLine($"Added entity '{ent}' to respawn list");
						}
					}
				}

				// Backward so RemoveAt keeps the unvisited indices valid. A timed entry waits for
				// its due time; an untimed one waits until its clone is off screen unless it
				// always respawns instantly.
				for (int i = respawnList.Count - 1; i >= 0; i--)
				{
					var info = respawnList[i];
					bool readyToRespawn = info.RespawnTime == null ? (info.Entity.AlwaysInstantRespawn || !Entity.IsOnScreen(info.Entity, 2, 4)) : Time.Game >= info.RespawnTime.Value;
					if (readyToRespawn)
					{
						respawnList.RemoveAt(i);
						info.Entity.DoNotActivateWhenSpawned = true;
						spawnedEntities.Add(info.Entity);
						Console.WriteLine($"Respawned entity '{info.Entity}' from respawn list");
					}
				}

				// Queued entities join the map only if not already present, and are activated
				// unless either opt-out flag is set.
				foreach (var ent in spawnedEntities)
				{
					ent.Map = map;
					if (!map.Entities.Contains(ent))
					{
						map.Entities.Add(ent);
						if (!ent.DoNotAutoActivate && !ent.DoNotActivateWhenSpawned)
						{
							ent.Activate();
						}
					}
				}
				spawnedEntities.Clear();

				player.GetCollisionInfo(out Rectangle tileRect, out RectangleF prevRect, out RectangleF playerRect);

				// Starts the death coroutine once. Setting levelEndRoutine makes PlayerControl
				// false, so this condition fails on later frames. Falling below the kill plane
				// selects the fall sequence.
				if (player.Dying
					// edge case, if player died and flew offscreen but input paused so the game never ended, reset somehow
					&& PlayerControl && !changingModesFromDeath)
				{
					levelEndRoutine = Coroutine.Create<double>(Died(player.Y >= map.Height + map.KillPlaneOffset), false);
				}

				// a dead player will ignore coins etc
				// a dying player should still grab coins, as that's even required to finish Beetle Dash and Heist
				if (!player.Dying && !player.Dead)
				{
					// get collision boxes in both current and last position
					RectangleF playerAABB = RectangleF.FromLTRB(
						Math.Min(prevRect.Left, playerRect.Left),
						Math.Min(prevRect.Top, playerRect.Top),
						Math.Max(prevRect.Right, playerRect.Right),
						Math.Max(prevRect.Bottom, playerRect.Bottom));
					foreach (var layer in map.ActiveLayers)
					{
						if (layer.IsCoinLayer)
						{
							for (int y = tileRect.Top; y < tileRect.Bottom; y++)
							{
								for (int x = tileRect.Left; x < tileRect.Right; x++)
								{
									// Converts map tile coordinates into layer tile coordinates.
									// The small epsilon stops float error from flooring 5 to 4.
									// Tile arrays are indexed relative to the layer area's
									// top-left corner.
									int tileX = Calc.Floor(x - layer.Offset.X + 0.0001);
									int tileY = Calc.Floor(y - layer.Offset.Y + 0.0001);

									if (layer.Area.Contains(tileX, tileY) && layer.Tiles[tileX - layer.Area.Left, tileY - layer.Area.Top].IsCoin)
									{
										var rect = new RectangleF(tileX + layer.Offset.X, tileY + layer.Offset.Y, 1, 1);
										if (rect.Intersects(playerAABB))
										{
											// collect it
											layer.Tiles[tileX - layer.Area.Left, tileY - layer.Area.Top] = new MapTile(default);
											Coin.PickedUpCoin();
											Coin.SpawnPickUpParticle(new Vector2(x + 0.5, y + 0.5));
										}
									}
								}
							}
						}
					}
				}

				// Triggers are rechecked after all movement, every unpaused frame.
				DoTriggerAreas();
			}
		}

		public override void Render(SpriteBatch batch)
		{
			// invoked before GameRenderer.Render
            if (sceneManager.Active && sceneManager.CurrentScene != null)
            {
				// The scene's pre-render hook runs before tweens update and before the level is
				// drawn.
				sceneManager.CurrentScene.OnPreRender(batch, renderer);
			}

            Core.RenderTweens.Update(Time.Game);
			Core.RealTimeTweens.Update(Time.Real);
			// The camera stops following a dying player unless the revive sequence has turned
			// tracking back on.
			if (!player.Dying || trackPlayerWhileDying)
			{
				renderer.UpdateCamera(player);
			}

			bool inShop = menu != null && menu.IsShopOpen;
            CleanupParticles();
            // The HUD is hidden during scenes, when UI is hidden and while the shop is open.
            renderer.Render(batch, player, Particles, false, !sceneManager.Active && !Core.HideUI && !inShop, BusPickedUp, true);
			sceneManager.Render(batch);
			sceneManager.PostRender();

            if (sceneManager.Active && sceneManager.CurrentScene != null)
            {
                sceneManager.CurrentScene.OnPostRender(batch, renderer);
            }

			sceneManager.RenderSkip(batch);
			if (paused)
			{
				MainFont.DrawInto("Paused", new Rectangle(0, 0, Core.ScreenWidth, Core.ScreenHeight), Core.Colors.TextColor, HAlign.Center, VAlign.Center, true, true, Core.Colors.TextStroke);
			}

			if (!Core.HideUI && !sceneManager.Active && PlayerControl)
			{
				if (!Core.HideUI && (menu == null || menu.Current == null))
				{
					// Hints sit on one row at y 260: the inventory hint is left-aligned at x 4 and
					// the vehicle exit hint is right-aligned at x 476.
					int hintY = 260;
					if (Core.HasInLevelInventory(map))
					{
						if (Core.GameState != null && Core.GameState.HasInventoryItems)
						{
							MainFont.DrawAligned(InventoryHintText.ProcessBinds(), new Vector2(4, hintY), Core.Colors.LevelIndicatorText, HAlign.Left, VAlign.Center, Core.Colors.LevelIndicatorStroke);
						}
					}
					if (player != null && player.Vehicle != null)
					{
						// The macro shown depends on whether the vehicle allows jumping out.
						string inputHint = player.Vehicle.CanJumpExit ? "[[DISEMBARK2]]" : "[[DISEMBARK]]";
						MainFont.DrawAligned(StringCache.Format(VehicleExitHintText, inputHint).ProcessBinds(), new Vector2(476, hintY), Core.Colors.LevelIndicatorText, HAlign.Right, VAlign.Center, Core.Colors.LevelIndicatorStroke);
					}
				}
			}

			if (menu.InMenu())
			{
				// The menu falls back to the default palette when there is no player or no
				// character entry for it.
				Palette pal = default;
				if (player != null)
				{
					var character = Character.GetCharacter(player.ActorName);
					if (character != null) pal = character.DialogBoxPal;
				}
				menu.Render(batch, pal);
			}

			if (ShowStageClearText)
			{
				MainFont.DrawAligned(StageClearText.ProcessBinds(), new Vector2(Core.ScreenWidth / 2, 64), Core.Colors.TextColor, HAlign.Center, VAlign.Center, Core.Colors.TextStroke);
			}
		}

		bool wasSuperMusic;

		#endregion

		#region IModeWithPlayer

		public bool PlayerControl
		{
			// Control is lost during a running transition, during a power change and for the whole
			// death coroutine.
			get { return (Transition == null || !Transition.Transitioning) && (player == null || !player.PoweringUpDown) && levelEndRoutine == null; }
		}

		public bool Silence { get; set; }

		public bool Started => started;

		/// <summary>
		/// An active scene may keep updating while a transition plays.
		/// </summary>
		public override bool CanUpdateWhileTransitioning => sceneManager != null && sceneManager.Active;

		public bool ShouldUpdateEntities
		{
			get
			{
				bool transitioning = Transition != null && Transition.Transitioning;
				if (CanUpdateWhileTransitioning)
				{
					transitioning = false;
				}
				// With an active scene, transitions are ignored here. The death coroutine blocks
				// entity updates unless a revive is possible.
				return !transitioning && (levelEndRoutine == null || CanArcadeRevive);
			}
		}

        public bool ResetPlayerState { get; set; }

		public bool DoNotTickAI => (sceneManager != null && sceneManager.Active) || (Transition != null && Transition.Transitioning);

        public override Transition DefaultTransitionIn => new FadeTransition(false, 0.25);
		public override Transition DefaultTransitionOut => new FadeTransition(true, 0.25);

        /// <summary>
        /// Coroutine resumed once per Update. It yields values where 1 means hold; during a fall
        /// the value ramps to 0 over the last second. It then either revives the player or leaves
        /// the level.
        /// </summary>
        IEnumerable<double> Died(bool fellOffMap)
		{
			deathSkip = false;

			var deathZone = default(ZoneDestination);
			if (map != null)
			{
                deathZone = map.Parent.DeathZone;
                // A death zone with no map name, or naming an unknown map, counts as none.
                if (deathZone.MapName.IsNullOrEmpty() || Assets.GetMap(deathZone) == null)
                {
                    deathZone = default;
                }
            }

			bool canRevive = CanArcadeRevive;

			// The one-second pause before the death animation applies only when there is no
			// revive.
			bool pause = !canRevive;
			var pauseTime = pause ? TimeSpan.FromSeconds(1) : TimeSpan.Zero;

			RenderTweenManager tweens = Core.RealTimeTweens;
			
			ISoundInstance deathSound = null;
			Cloud cloud = null;
            
			if (!canRevive)
			{
				Audio.StopAllMusic();
				deathSound = Audio.PlaySound(AssetType.SfxDeath, 1);
			}
			else
			{
				Audio.PopMusicTo(MusicTag.Base);
				if (Audio.MusicCount == 0)
				{
					ResetMusic();
				}
				// The revive cloud is spawned far off the map; the player enters it as a vehicle
				// later in the revive step.
				cloud = EntityPool.Get<Cloud>(JVal.Null, new Vector2(-100, -100));
				cloud.Mirror = false;
				cloud.IsReviveCloud = true;
				Core.SpawnEntity(cloud);
			}

			bool canCollide = false;
			double previousY = player.Y;
			double playerOriginalY = player.Y;
            bool trackPlayer = false;
			Entity entFollowedByPlayer = null;
            int? nonAnchoredReviveY = null;
			if (canRevive)
			{
				if (player.ReviveY != null)
				{
					nonAnchoredReviveY = player.ReviveY.Value;
					trackPlayer = true;
				}
				if (!player.ReviveAnchor.IsNullOrEmpty())
				{
                    foreach (var ent in map.Entities)
					{
						if (Franca.StringHelper.CaseInsensitiveComparer.Equals(ent.Name, player.ReviveAnchor))
						{
							entFollowedByPlayer = ent;
							trackPlayer = true;
						}
					}
				}
			}

			// Finds where to bring the player back: scanning their column, the result lands 2
			// tiles below the lowest blocking collision. With topY 5 and collision bottoms at 8
			// and 12, it lands at 14. If that passes bottomY, it uses camera Y plus 10.
			if (fellOffMap || entFollowedByPlayer != null || nonAnchoredReviveY != null)
			{
				// get nearest solid to move to, for falling off the map or whatever else
				double playerX = player.X;
				if (fellOffMap)
				{
					// NaN means no pit X was recorded, so the current X is used.
					if (!double.IsNaN(player.DeathPitX))
					{
						playerX = player.DeathPitX;
					}
				}

                int startX = Calc.Floor(playerX);
                // The scan ends one tile above the player, capped at one row past the map height.
                int bottomY = Math.Min(Map.Height + 1, Calc.Floor(player.Y - 1));
                // The scan starts at most 10 tiles below the camera top and always at least one
                // row above bottomY.
                int topY = Math.Min(bottomY - 1, Calc.Floor(renderer.Camera.TilePos.Y) + 10);
                if (entFollowedByPlayer != null)
				{
					int entHeight = entFollowedByPlayer.Sprite == null ? 1 : entFollowedByPlayer.Sprite.SizeY;
                    // When following an anchor entity, the scan also starts above it by its sprite
                    // height plus 2 tiles, and collisions with that entity are skipped.
                    topY = Math.Min(topY, Calc.Floor(entFollowedByPlayer.Y) - entHeight - 2);
                }
				if (nonAnchoredReviveY.HasValue)
				{
					topY = Math.Min(topY, nonAnchoredReviveY.Value);
				}

				Rectangle checkTiles = new Rectangle(startX, topY, 1, bottomY - topY);
				RectangleF checkRect = checkTiles;
				var adjustedY = checkRect.Top + 2;

				var collisions = Physics.GetCollisions(Map, checkTiles, player, true, (float)player.Z);
				foreach (var col in collisions)
				{
					var entity = Physics.GetBlockEntity(col.EntityID);
					if (entity != null && entity == entFollowedByPlayer)
                    {
						continue; // ignore collisions with entity we're following
					}

					if (!checkRect.Intersects(col.Rect))
					{
						continue;
					}
					adjustedY = Math.Max(col.Rect.Bottom + 2, adjustedY);
				}

				if (adjustedY > bottomY)
				{
					adjustedY = renderer.Camera.TilePos.Y + 10;
				}

				previousY = adjustedY;
				player.X = playerX;
			}

			if (fellOffMap)
			{
				var timeMax = TimeSpan.FromSeconds(1.5) + pauseTime;
				if (canRevive)
				{
                    var time = Time.Game;
					while (Time.Real - time < timeMax)
					{
						yield return 1 - Calc.Clamp((Time.Game - time).TotalSeconds - (timeMax.TotalSeconds - 1), 0, 1);
					}
				}
				else
				{
					// Without a revive, the fall waits 1.5 s plus the pause in real time, unless
					// Cancel skips it. With timeMax 2.5 s, 2 s in it yields 0.5.
					var time = Time.Real;
					while (Time.Real - time < timeMax)
					{
						yield return 1 - Calc.Clamp((Time.Real - time).TotalSeconds - (timeMax.TotalSeconds - 1), 0, 1);
						if (deathSkip)
						{
							break;
						}
					}
				}
			}
			else
			{
				bool skipped = false;
				TimeSpan startTime;
				if (canRevive)
				{
					startTime = Time.Game;
					while (Time.Game - startTime < pauseTime)
					{
                        yield return 1;
                    }
                }
				else
				{
					startTime = Time.Real;
					while (Time.Real - startTime < pauseTime)
					{
						yield return 1;
						if (deathSkip)
						{
							skipped = true;
							break;
						}
					}
				}

				if (!skipped)
				{
					// The death hop rises up to 3 tiles along a sine over 0.5 s, then drops 20
					// tiles over 0.8 s. Only a death without revive can skip it.
					double baseY = player.Y;
					double alpha = 1;
					var tween = Tween.Sequence(tweens,
						Tween.Double(null).From(0).To(1).OnTick(v => { player.Y = baseY - Math.Sin(v * Math.PI) * 3; }).Duration(0.5),
						Tween.Parallel(
							Tween.Double(null).From(0).To(1).OnTick(v => { player.Y = baseY + v * 20; }).Duration(0.8),
							Tween.Pause(0.2)
							)
					).Start();
					while (tween.State != TweenState.Stop)
					{
						yield return alpha;
						if (!canRevive && deathSkip) break;
					}
				}
			}

			if (canRevive)
			{
				// The second chance is used up before reviving; its previous value decides the
				// invulnerability and revive kind.
				var secondChance = Core.GameState.ActiveState.SecondChance;
				Core.GameState.ActiveState.SecondChance = SecondChanceType.None;

				player.CanCollide = canCollide;
				player.EnterVehicle(cloud);
				player.ReviveInvuln(secondChance);

				var ease = Franca.Easing.BackEase.Out;
				// The player rises from just below the screen, at most 5 tiles of kill-plane
				// offset counted, to the computed Y. It uses a back-ease over 1.5 s after a 0.5 s
				// pause. Camera tracking resumes once they reach their original height.
				double baseY = renderer.Camera.TilePos.Y + 20 + Math.Min(player.Map.KillPlaneOffset, 5) - 1;
				
				var tween = Tween.Sequence(tweens,
					Tween.Pause(0.5),
                    Tween.Double(null).From(0).To(1).OnTick(t =>
					{
						player.Dead = false;
                        player.Y =Calc.Lerp(baseY, previousY, ease.Ease(t));
						if (player.Y <= playerOriginalY)
						{
							trackPlayerWhileDying = trackPlayer;
						}
					}).Duration(1.5)
                ).Start();
                while (tween.State != TweenState.Stop)
				{
                    yield return 1;
                }

				// Anchor and revive height are cleared so the next death computes them again.
				player.ReviveAnchor = null;
				player.ReviveY = null;
				player.Revive(secondChance);
				trackPlayerWhileDying = false;
			}
			else
			{
				Core.GameState.ActiveState.SecondChance = SecondChanceType.None;
				trackPlayerWhileDying = false;

				if (deathSound != null)
				{
					// Waits for the death sound to finish; Cancel stops it early.
					while (deathSound.State == AudioState.Playing)
					{
						yield return 1;
						if (deathSkip)
						{
							deathSound.Stop();
							break;
						}
					}
				}

				// The order of exits is: a valid death zone first, then the overworld for arenas
				// without NoArenaExit, otherwise a restart at the checkpoint. Unlike RestartRoom,
				// that restart keeps the player state.
				changingModesFromDeath = true;
				if (!deathZone.MapName.IsNullOrEmpty())
				{
					var deathMap = Assets.GetMap(deathZone.MapName);
					if (deathMap != null)
					{
						Parent.ChangeMode(new Game(Parent, deathMap, deathZone.Position, null, deathZone.Flip));
						yield break;
					}
				}

				if (arenaState.IsArena && !map.Parent.NoArenaExit)
				{
                    Core.Container.EnterOverworld(map);
                }
				else
				{
				    Parent.ChangeMode(new Game(Parent, baseMap, new PointF(map.Checkpoint.X - 0.5, map.Checkpoint.Y - 1)));
				}
			}
		}

		#endregion

		#region IMapProvider

		/// <summary>
		/// Zero until a door-game door is entered; EnterDoorGame reads it to tell the first door
		/// apart from later ones.
		/// </summary>
		public int CurrentDoorGameIndex { get; set; }

		public int? BusX { get; set; }
		/// <summary>
		/// Passed to the renderer each frame.
		/// </summary>
		public bool BusPickedUp { get; set; }

        public MapInstance Map => map;

		#endregion

		#region IRenderProvider

		public GameRenderer Renderer => renderer;

        #endregion

        #region IModeWithPlayer

        Player IModeWithPlayer.Player => player;

		#endregion

		#region temp things

		public Player Player => player;

		public override Music Music
		{
			get
			{
				// No map or parent means no music.
				if (map == null || map.Parent == null) return null;
				return map.Parent.Music;
			}
		}

		public override Color? ClearColor => null;

		#endregion

		/// <summary>
		/// Set by every input handler and cleared in NewFrame.
		/// </summary>
		public bool HasInputThisFrame { get; set; }

		/// <summary>
		/// Read in Stop to restore the state saved before a cutscene.
		/// </summary>
		public bool RestoreNonCutscenePlayerState { get; set; }

		/// <summary>
		/// Read in Render to show the stage-clear prompt.
		/// </summary>
		public bool ShowStageClearText { get; set; }

		public override bool CanSkipCutscenesWithBackButton
		{
			get
			{
				if (sceneManager == null) return false;
				return sceneManager.CanSkipWithBackButton;
			}
		}

		public bool CanArcadeRevive
		{
			get
			{
				// A revive needs either permission for this map or a pending arcade-revive second
				// chance, and is also refused whenever the map has a valid death zone to send the
				// player to.
				if (!Core.CanArcadeRevive(map) && Core.GameState.ActiveState.SecondChance != SecondChanceType.ArcadeRevive)
				{
					return false;
				}
				var deathZone = default(ZoneDestination);
				if (map != null)
				{
					deathZone = map.Parent.DeathZone;
					if (deathZone.MapName.IsNullOrEmpty() || Assets.GetMap(deathZone) == null)
					{
						deathZone = default;
					}
				}

				if (deathZone.MapName != null)
                {
					return false;
				}

				return true;
			}
		}
	}
}
