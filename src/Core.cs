/*
 * Holds process-wide game state as static members: fullscreen settings fixed by platform,
 * toggleable options and debug flags, shared services, controller-dependent font choice, a
 * two-slot render target rotation, height and depth conversions, and language switching. Most
 * helpers go through CurrentMode, the mode returned by Container.PeekMode, and do nothing or
 * return a default when it is null or not a Game. Init must run before GetPseudoRandomGameSeed is
 * used without a GameState, because that path reads Random. Controller and language changes both
 * call StringMacros.InvalidateCache so text built from macros is rebuilt. CreateRenderTargets must
 * run before SwitchRenderTargets is called without a target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Coroutines;
using Franca;
using Franca.Gui;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Maps;
using RalsaFen.Particles;
using RalsaFen.Scenes;
using RalsaFen.Sprites;
using RalsaFen.Transitions;

namespace RalsaFen
{
	public static class Core
	{
		public static ScreenState FullscreenState => fullscreenState;
		public static FullscreenMode FullscreenMode => fullscreenMode;
		private static readonly ScreenState fullscreenState;
		private static readonly FullscreenMode fullscreenMode;

		public const bool ThrowCoroutines = false;
		public const bool ShouldEmitSourceFiles = false;

		/// <summary>
		/// Runs once at type initialization. An OS name matching "Windows" in any case gets
		/// FullMonitor with Exclusive mode, and any other OS gets FillMonitor with Borderless. Both
		/// fields are readonly, so ToggleFullscreen always uses the value chosen here.
		/// </summary>
		static Core()
		{
			if (StringHelper.CaseInsensitiveComparer.Equals(Platform.OS, "Windows"))
			{
				fullscreenState = ScreenState.FullMonitor;
				fullscreenMode = FullscreenMode.Exclusive;
			}
			else
			{
				fullscreenState = ScreenState.FillMonitor;
				fullscreenMode = FullscreenMode.Borderless;
			}
		}

		/// <summary>
		/// Random stays null until this runs.
		/// </summary>
		public static void Init()
		{
			Random = new RNG();
		}
		
		public const int EmoteMaxTypes = 31; // There are 32 indexes, but one of them is the Zero "no emote" object

		// Toggleable Options
		public static bool Hitstop
		{
			get => hitstop;
			set => hitstop = value;
		}
		private static bool hitstop = true;

		public static bool AutoSkipCutscenes
		{
			get => autoSkipCutscenes;
			set => autoSkipCutscenes = value;
		}
		private static bool autoSkipCutscenes = false;

		public static IAchievementManager Achievements
		{
			get;
			private set;
		}

		public static void SetAchievementManager(IAchievementManager manager)
		{
			if (manager is null) { { throw new ArgumentNullException("manager"); } }
			Achievements = manager;
		}

		/// <summary>
		/// A null map counts as neither god mode nor instant death. A non-null map must have a
		/// non-null Parent, because InstantDeath is read from it.
		/// </summary>
		public static bool CanArcadeRevive(MapInstance map)
		{
			bool mGodMode = false;
			bool mInstaDeath = false;
			if (map != null)
			{
				mGodMode = map.GodMode;
				mInstaDeath = map.Parent.InstantDeath;
			}
			return CanArcadeRevive(mGodMode, mInstaDeath);
		}

		/// <summary>
		/// God mode wins even over instant death, and instant death otherwise forbids revive. After
		/// that the result follows GameState.ArcadeRevive and is false with no GameState. Examples:
		/// (true, true) gives true, and (false, false) with a null GameState gives false.
		/// </summary>
		public static bool CanArcadeRevive(bool godMode, bool instantDeath)
		{
			if (godMode) { return true; }
			if (instantDeath) { return false; }

			return
				(GameState != null) &&
				GameState.ArcadeRevive;
		}

		public static bool HasInLevelInventory(MapInstance map)
		{
			return HasInLevelInventory(map?.DisableInventory ?? false);
		}

		/// <summary>
		/// The map flag wins. Unlike CanArcadeRevive, a missing GameState counts as enabled, so
		/// (false) with a null GameState gives true.
		/// </summary>
		public static bool HasInLevelInventory(bool mapDisableInventory)
		{
			if (mapDisableInventory) { return false; }

			return
				(GameState == null) ||
				GameState.InLevelInventory;
		}

		/// <summary>
		/// These setters are write-only and drop the value when GameState is null. Reads go through
		/// CanArcadeRevive and HasInLevelInventory.
		/// </summary>
		public static bool ArcadeRevive
		{
			set { if (GameState != null) { GameState.ArcadeRevive = value; } }
		}

		public static bool InLevelInventory
		{
			set { if (GameState != null) { GameState.InLevelInventory = value; } }
		}

		public static bool CanReflect => true;

		public static bool ModSupport => true;

		public static GraphicsDevice GraphicsDevice { get; set; }
		public static Container Container { get; set; }
		public static ContentManager Content { get; set; }
		public static ColorProfile Colors { get; set; }
		public static GameState GameState { get; set; }
		public static RNG Random { get; set; }

		public static TileID CoinTile { get; set; }
		
		/**
		 * DEBUG FUNCTIONS
		 */
		public static bool DebugCollisionBoxes { get; set; }
		public static bool DebugHitboxes { get; set; }
		public static bool DebugCamera {get; set; }
		public static bool HideUI { get; set; }
		public static bool HideDialog { get; set; }
		public static bool CheatsEnabled { get; set; }
		public static bool GodMode { get; set; }
		public static bool AntiGrav { get; set; }
		public static bool SkipLevels { get; set; }
		public static bool DebugMenuEnabled { get; set; }
		public static bool SwitchBlockOverride { get; set; }

		public static bool NTSC { get; set; }
		
		public static bool DisableLStickMove { get; set; }
		public static bool DisableRStickMove { get; set; }
		public static bool DisableF11Fullscreen { get; set; }
		public static bool DisableAltEnterFullscreen { get; set; }

		public static KeyboardType KeyboardLayout { get; set; }
		public static ControllerType GamepadLayout { get; set; }

		public static bool ReduceFlashing { get; set; }
		public static bool IntegerScaling { get; set; }
		public static VSyncOptions VSync { get; set; }

		public static CustomLevelLoader CustomLevelLoader { get; set; }
		
		public const int TileSize = 16;
		/// <summary>
		/// The multiplication runs first: 60 * 16 / 2 = 480, giving a 480x270 screen.
		/// </summary>
		public const int ScreenWidth = 60 * TileSize/2;
		public const int ScreenHeight = 270;
		public const int DrawTilesPaddingH = 2;
		public const int DrawTilesPaddingV = 2;
		/// <summary>
		/// Integer division: 480 / 16 + 2 * 2 = 34 tiles across, and 270 / 16 = 16, plus 4, gives
		/// 20 tiles down.
		/// </summary>
		public const int DrawTilesX = ScreenWidth / TileSize + (DrawTilesPaddingH * 2);
		public const int DrawTilesY = ScreenHeight / TileSize + (DrawTilesPaddingV * 2);
		public const int DefaultKillPlaneOffset = 5;
		public const double DefaultPlatformThickness = 6 / 16.0;
		public const double ReducedFlashingStrength = 0.7;

		/// <summary>
		/// The setter below stores any value as given. These bounds are not applied there, so
		/// callers must keep the FOV within them.
		/// </summary>
		public const double HorizontalFOVMin = 70;
		public const double HorizontalFOVMax = 120;
		public const double HorizontalFOVDefault = 105;

		private static double hfov = HorizontalFOVDefault;
		public static double HorizontalFOV
		{
			get => hfov;
			set => hfov = value;
		}
		
		/// <summary>
		/// When no mode is active the particle is not spawned.
		/// </summary>
		public static void SpawnParticle(ParticleRef p)
		{
			if (CurrentMode == null) { return; }

			CurrentMode.SpawnParticle(p);
		}
		
		/// <summary>
		/// 1/20 s, i.e. one shake step every 50 ms.
		/// </summary>
		private static readonly TimeSpan camShakeFrequency = TimeSpan.FromSeconds(1.0 / 20);
		public static TimeSpan CamShakeFrequency => camShakeFrequency;
		
		private static CoroutinePool coroutines = new CoroutinePool();
		public static CoroutinePool Coroutines => coroutines;

		private static RenderTweenManager renderTweens = new RenderTweenManager();
		public static RenderTweenManager RenderTweens => renderTweens;

		private static RenderTweenManager realTimeTweens = new RenderTweenManager();
		public static RenderTweenManager RealTimeTweens => realTimeTweens;

		private static readonly DialogManager dialogManager = new RalsaFen.Dialogue.DialogManager();
		public static DialogManager DialogManager => dialogManager;

		/// <summary>
		/// This is null when Container is unset, and every helper that reads it checks for that.
		/// </summary>
		public static Mode CurrentMode => Container?.PeekMode();

		/// <summary>
		/// Comparing only against the platform fullscreen state means any other state, including
		/// other window sizes, goes to fullscreen, while fullscreen returns to Windowed2X.
		/// Container must be set.
		/// </summary>
		public static void ToggleFullscreen()
		{
			if (Container.ScreenState == FullscreenState)
			{
				Container.SetResolution(ScreenState.Windowed2X);
			}
			else
			{
				Container.SetResolution(FullscreenState);
			}
		}

		/// <summary>
		/// XOR with the base seed, so passing 0 returns the base seed unchanged.
		/// </summary>
		public static int GetPseudoRandomGameSeed(int randomHash)
		{
			return randomHash ^ GetPseudoRandomGameSeed();
		}

		/// <summary>
		/// With a GameState the seed depends only on the save file hash and the active player's
		/// name hash, so it repeats for the same file and character. Without one it uses
		/// Random.Next and changes on each call.
		/// </summary>
		public static int GetPseudoRandomGameSeed()
		{
			int fileHash = GameState?.GameFileHash ?? Random.Next();
			PlayerType player = Core.GetActivePlayer();
			int playerNameHash = StringCache.ToStringCached(player, (int)player).GetUniqueHash();
			return (fileHash ^ playerNameHash);
		}

		/// <summary>
		/// This is null unless the current mode is a Game whose Renderer and Camera both exist, so
		/// callers must check it.
		/// </summary>
		public static Shake Shake
		{
			get
			{
				Game g = CurrentMode as Game;
				if (g == null || g.Renderer == null || g.Renderer.Camera == null) { return null; }
				return g.Renderer.Camera.Shake;
			}
		}
		
		/// <summary>
		/// Current character being play by Player 1.
		/// </summary>
		/// <returns></returns>
		public static PlayerType GetActivePlayer()
		{
			// Yuzu is the default when no game is loaded.
			if (GameState == null) { return PlayerType.Yuzu; }
			return GameState.ActivePlayer;
		}

		/// <summary>
		/// The current player's actor name is looked up as a Character. With no player, or no
		/// matching character, the default palette is returned.
		/// </summary>
		public static Palette GetPlayerDialogPalette()
		{
			string p = (CurrentMode as IModeWithPlayer)?.Player?.ActorName;
			Character ch = (p == null) ? null : Character.GetCharacter(p);
			if (ch == null) { return Palette.DefaultPalette; }
			return ch.DialogBoxPal;
		}

		/// <summary>
		/// The per-player NPC palette is built once and then reused by name. The first call copies
		/// the first three colours of the player palette, replaces the fourth with colour 5, and
		/// registers the result under "&lt;actor&gt; NPC dialog palette". Later calls find it
		/// through TryGetPalette. If the player palette's colours can't be read, the default
		/// palette is returned and nothing is registered.
		/// </summary>
		public static Palette GetNpcDialogPalette()
		{
			string p = (CurrentMode as IModeWithPlayer)?.Player?.ActorName;
			string paletteName = StringCache.Format(
				"{0} NPC dialog palette",
				p
			);

			if (Palette.TryGetPalette(paletteName, out Palette existing) == RegisterResult.Exists) {
				return existing;
			}

			if (!Palette.TryGetPaletteColors(Core.GetPlayerDialogPalette(), out Palette.PaletteColors colors)) {
				return Palette.DefaultPalette;
			}

			return Palette.RegisterPalette(
				new Palette.PaletteColors(
					colors.C0,
					colors.C1,
					colors.C2,
					Palette.GetColor(5)
				),
				-1,
				paletteName);
		}
		
		public static void SpawnEntity(Entity entity)
		{
			// Only a Game mode accepts entities; in any other mode the entity is dropped.
			if (CurrentMode is not Game m) { { return; } }
			m.SpawnEntity(entity);
		}

		/// <summary>
		/// A missing sprite asset yields default(ParticleRef). Otherwise the pooled reference is
		/// returned even when no mode is active, in which case it was never spawned.
		/// </summary>
		public static ParticleRef SpawnParticle(AssetType spriteAsset, Vector2 position, bool centered = false, bool loop = false, double animSpeed = 30.0, bool mirror = false, bool flip = false)
		{
			ISprite sprite = Assets.Get<ISprite>(spriteAsset);
			if (sprite == null) { return default(ParticleRef); }

			ParticleRef reference = ParticlePool.Get(sprite, position, centered, loop, animSpeed, mirror, flip);
			SpawnParticle(reference);
			return reference;
		}

		public static ParticleRef SpawnParticle(AssetType spriteAsset, Vector2 position, Palette palette, bool centered = false, bool loop = false, double animSpeed = 30.0, bool mirror = false, bool flip = false)
		{
			ISprite sprite = Assets.Get<ISprite>(spriteAsset);
			if (sprite == null) { return default(ParticleRef); }

			ParticleRef reference = ParticlePool.Get(sprite, position, palette, centered, loop, animSpeed, mirror, flip);
			SpawnParticle(reference);
			return reference;
		}

		/// <summary>
		/// Uses the game's own DefaultTransitionOut and does nothing outside a Game mode.
		/// </summary>
		public static void Zone(ZoneDestination destination)
		{
			Game g = CurrentMode as Game;
			if (g == null) { return; }

			g.Zone(destination, g.DefaultTransitionOut);
		}

		public static void Zone(ZoneDestination destination, Transition transition)
		{
			Game g = CurrentMode as Game;
			if (g == null) { return; }

			g.Zone(destination, transition);
		}

		#region Text
		/// <summary>
		/// There are five fonts for six layouts, because GetMainFont maps both Switch and SNES to
		/// the Nintendo font.
		/// </summary>
		public static void InitFonts(
			PixelFont mainKeyboard,
			PixelFont mainXInput,
			PixelFont mainXbox,
			PixelFont mainNintendo,
			PixelFont mainPlayStation)
		{
			mainFontKeyboard = mainKeyboard;
			mainFontXInput = mainXInput;
			mainFontXbox = mainXbox;
			mainFontNintendo = mainNintendo;
			mainFontPlayStation = mainPlayStation;
		}

		/// <summary>
		/// Use whenever input method changes.
		/// </summary>
		/// <param name="type"></param>
		public static void SwitchControllerType(ControllerType type) {
			// Acts only on a real change, so repeated calls with the same type don't invalidate
			// the macro cache. Keyboard is never recorded as the last gamepad.
			if (controllerType != type) {
				controllerType = type;
				StringMacros.InvalidateCache();
				if (controllerType != ControllerType.Keyboard) { // keep track of the last one typed
					lastGamepadType = controllerType;
				}
			}
		}

		private static ControllerType lastGamepadType = ControllerType.XInputGamepad;
		private static ControllerType controllerType = ControllerType.Keyboard;
		/// <summary>
		/// If either the GamepadLayout setting or the detected type has the numeric value 0, the
		/// detected type is used. Otherwise the setting replaces the detected type.
		/// </summary>
		public static ControllerType ControllerType => (GamepadLayout == 0 || controllerType == 0) ? controllerType : GamepadLayout;
		
		private static PixelFont mainFontXInput;
		private static PixelFont mainFontXbox;
		private static PixelFont mainFontKeyboard;
		private static PixelFont mainFontNintendo;
		private static PixelFont mainFontPlayStation;

		/// <summary>
		/// Any value without a case, including the default, falls back to the keyboard font.
		/// Results are null until InitFonts runs.
		/// </summary>
		private static PixelFont GetMainFont(ControllerType layout)
		{
			return layout switch
			{
				ControllerType.Keyboard => mainFontKeyboard,
				ControllerType.XboxGamepad => mainFontXbox,
				ControllerType.NintendoSwitchGamepad => mainFontNintendo,
				ControllerType.SnesUsbGamepad => mainFontNintendo,
				ControllerType.PlayStationGamepad => mainFontPlayStation,
				ControllerType.XInputGamepad => mainFontXInput,
				_ => mainFontKeyboard
			};
		}

		public static PixelFont MainFont => GetMainFont(ControllerType);
		public static PixelFont KeyboardFont => GetMainFont(ControllerType.Keyboard);
		/// <summary>
		/// With GamepadLayout at 0 this uses the last gamepad seen, which starts as XInput, so
		/// gamepad glyphs stay available while the player is on keyboard.
		/// </summary>
		public static PixelFont GamepadFont => GetMainFont((GamepadLayout == 0) ? lastGamepadType : GamepadLayout);

		public static int MainFontLinespace
		{
			get
			{
				var font = MainFont;
				// Falls back to TileSize (16) when fonts are not yet initialized.
				if (font == null) { return TileSize; }
				return (int)font.GetFontMetrics(1.0, 1.0, false, false).Linespace;
			}
		}

		[Localizable(false, "Name of the current language (so for example for a Japanese translation change English to 日本語)")]
		public static string LanguageText = "English";
		private static AssetType currentLanguage = AssetType.LanguageEN;
		#endregion

		#region Render Targets
		private static RenderTarget currentTarget;
		private static RenderTarget lastTarget;
		private static List<RenderTarget> renderTargets;
		private static int renderTargetIndex;

		/// <summary>
		/// Each target is disposed separately, and a failure is logged without stopping the loop.
		/// The list itself is left in place until CreateRenderTargets replaces it.
		/// </summary>
		public static void DisposeRenderTargets()
		{
			Console.WriteLine("Disposing fullscreen rendertargets");
			if (renderTargets != null)
			{
				foreach (RenderTarget rt in renderTargets)
				{
					try { rt.Dispose(); }
					catch (Exception ex)
					{
						Console.WriteLine(
							"Could not dispose fullscreen rendertarget: " +
							ex.ToStringInvariant());
					}
				}
			}
		}

		public static void CreateRenderTargets(int width, int height)
		{
			DisposeRenderTargets();

			Console.WriteLine(string.Format(
				"Creating new rendertargets at {0}x{1}",
				width.ToStringInvariant(), height.ToStringInvariant()));

			// Restarting at slot 0 keeps the rotation aligned with the new pair.
			renderTargetIndex = 0;
			renderTargets = new List<RenderTarget>(2);
			for (int i = 0; i < 2; i++)
			{
				renderTargets.Add(new RenderTarget(width, height, depthStencil: true));
			}
		}

		/// <summary>
		/// Switches the current render target to
		/// the other one in the backbuffer array.
		/// </summary>
		public static RenderTarget SwitchRenderTargets(RenderTarget target = null)
		{
			// The previous current target is saved first so LastTarget always reflects the prior
			// call. Without an argument the slot at the index is returned and the index moves to
			// the other slot: 0 returns target 0 and sets 1, and the next call returns target 1
			// and sets 0. An explicit target leaves the index unchanged.
			lastTarget = currentTarget;

			if (target == null)
			{
				RenderTarget temp = renderTargets[renderTargetIndex];
				renderTargetIndex = Calc.Wrap(renderTargetIndex + 1, 2);
				currentTarget = temp;
			}
			else
			{
				currentTarget = target;
			}

			return currentTarget;
		}

		/// <summary>
		/// Clears only the tracking state; the created targets are kept for reuse.
		/// </summary>
		public static void ResetRenderTargets()
		{
			lastTarget = null;
			currentTarget = null;
			renderTargetIndex = 0;
		}

		public static RenderTarget CurrentTarget => currentTarget;
		public static RenderTarget LastTarget => lastTarget;
		#endregion

		#region Math
		/// <summary>
		/// Converts between world and map space height values.
		/// Get the integer back in map space with Math.Round
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double MapHeightToWorld(short value)
		{
			// The scale factor is 1.0, so map and world heights are numerically equal;
			// WorldHeightToMap rounds back to a short.
			return value / 1.0;
		}

		/// <summary>
		/// Converts between world and map space height values.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static short WorldHeightToMap(double value)
		{
			return (short)Calc.Round(value * 1.0);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float WorldHeightToDepth(double height)
		{
			// Maps the short range onto depth and inverts it. Height -32768 gives v = 0 and depth
			// 1, and height 32767 gives v = 1 and depth 0, so greater heights get smaller depth.
			double v = ((height * 1.0) + 32768) / 65535;
			return 1.0f - (float)v;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float MapHeightToDepth(short height)
		{
			return WorldHeightToDepth(MapHeightToWorld(height));
		}
		#endregion
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ScreenString MakeDefaultScreenString(bool wordWrap = true)
		{
			// The string starts empty and uses whichever font matches the controller at creation
			// time.
			return new ScreenString(MainFont, 1, "", wordWrap);
		}

		public static AssetType CurrentLanguage { get => currentLanguage; private set => currentLanguage = value; }
		public static void ChangeLanguage(AssetType asset)
		{
			// If the asset can't be fetched or is null, a warning is logged and the method returns
			// early. The current language stays as it was and the macro cache is not invalidated.
			GameLanguage language;
			try
			{
				language = Assets.Get<GameLanguage>(asset);
			}
			catch (Exception e)
			{
				Console.WriteLine($"Warning! Error when getting language from asset '{asset}':");
				Console.WriteLine(e);
				return;
			}
			if (language is null)
			{
				Console.WriteLine($"Warning! Could not change language because '{nameof(language)}' was null");
				return;
			}

			try
			{
				// CurrentLanguage changes only after Load succeeds.
				Localizer.Load(language);
				CurrentLanguage = asset;
			}
			catch (Exception e)
			{
				// On a load failure this tries English and sets CurrentLanguage to English even if
				// that reload also fails.
				try
				{
					Localizer.Load(Assets.Get<GameLanguage>(AssetType.LanguageEN));
				}
				catch
				{
					Console.WriteLine($"Warning! Error when defaulting language to 'EN':");
				}
				CurrentLanguage = AssetType.LanguageEN;
				Console.WriteLine($"Warning! Error when changing language to '{language.Name}':");
				Console.WriteLine(e);
			}
			// Reached after either load path, so macro text is rebuilt for whichever language
			// ended up loaded.
			StringMacros.InvalidateCache();
		}
	}
}
