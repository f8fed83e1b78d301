/*
 * Loads the game's textures, fonts, languages, shaders, sounds, music, maps and sprites, and keeps
 * them in static dictionaries keyed by AssetType, map name or file name. Init must run first: it
 * stores the content manager, starts every load, subscribes the map and tileset load handlers, and
 * queues all sprites for packing into one shared atlas texture. The caller then polls Loaded until
 * it returns true. On the first poll Loaded wires up fonts, loads the maps and registers
 * characters; on a later poll it fits every collected tileset into the tileset atlas. Some entries
 * only appear once their load callback runs, so Get, Has, GetMap and PlaySound are meant for use
 * after loading finishes.
 */
using Franca;
using Franca.Audio;
using Franca.Compression;
using Franca.Localization;
using RalsaFen.Maps;
using RalsaFen.Scenes;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;
using System.IO;
using File = System.IO.File;
using System.Linq;
using Calc = Franca.Calc;

namespace RalsaFen {
	/// <summary>
	/// All state is static and shared by the whole process. Init assigns the dictionaries, lists
	/// and atlas that every other member reads, so calling anything else before Init fails on null
	/// fields.
	/// </summary>
	public static class Assets {
		/// <summary>
		/// Stored by Init and used for every later load and unload in this class. Some early loads
		/// in Init go through Core.Content instead of this field.
		/// </summary>
		private static ContentManager content;

		private static Func<bool> miniGameAssetsLoaded;
		/// <summary>
		/// Keyed by file name and read only by GetMiniGameResource. Init creates it empty.
		/// </summary>
		private static Dictionary<string, object> miniGameAssets;

		/// <summary>
		/// Central store behind Get and Has. Many values come straight from a loader's return
		/// value, but some are written only inside load callbacks: the cloud halves, the coin and
		/// ticket sprites, the advance cursors, and every sprite through LoadSpriteAnims. Until
		/// such a callback has run, Get on that key throws "Asset not found".
		/// </summary>
		private static Dictionary<AssetType, object> assets;

		/// <summary>
		/// Maps a music file name, compared case-insensitively, to the time it loops back to. It
		/// stays null until Init parses looppoints.txt, and SetLoopPoint checks for that.
		/// </summary>
		private static Dictionary<string, TimeSpan> loopPoints;

		public static AudioContext Audio;
		public static AudioManager SoundManager;
		public static AudioManager MusicManager;

		/// <summary>
		/// Filled by the Map.OnMapLoaded handler that Init subscribes, keyed by each map's MapName
		/// with case-insensitive comparison. A later map with the same name replaces the earlier
		/// entry.
		/// </summary>
		public static Dictionary<string, Map> Maps;
		public static List<Map> FixedMaps;
		public static VoiceOver VO;

		/// <summary>
		/// Collects every tileset raised through Tileset.OnTilesetLoaded while
		/// StoreTilesetForAtlassing is subscribed. The final stage of Loaded unsubscribes that
		/// handler, so tilesets loaded after that point are not collected here.
		/// </summary>
		private static List<Tileset> storedTilesetsForAtlassing;
		/// <summary>
		/// Every textured tileset is fitted into this atlas in the last stage of Loaded.
		/// TryFitTileset grows it when it runs out of room.
		/// </summary>
		public static LargeTextureAtlas<Tileset> TilesetAtlas;

		/// <summary>
		/// Describes one sprite waiting to be packed into the sprite atlas. Image may still be
		/// loading when this record is created; Size and CanMirror are passed on unchanged to the
		/// PackedSprite that LoadSpriteAnims builds.
		/// </summary>
		private readonly struct SpriteInfo {
			public readonly AssetType Type;
			public readonly Sprites.IndexedImage Image;
			public readonly Size Size;
			public readonly bool CanMirror;
			public SpriteInfo(AssetType type, Size size, bool canMirror, Sprites.IndexedImage image) {
				this.Type = type;
				this.Size = size;
				this.Image = image;
				this.CanMirror = canMirror;
			}
		}
		/// <summary>
		/// Sprites queued by LoadSprite with packIntoAtlas set. PackSprites clears this list and
		/// sets it to null once the atlas is built.
		/// </summary>
		private static List<SpriteInfo> spriteInfo;

		/// <summary>
		/// Stays false while Init is still queuing sprites, so image callbacks that finish early
		/// cannot pack a partial list. PackSprites sets it back to false after packing, which makes
		/// any later call return at once instead of walking the now-null spriteInfo.
		/// </summary>
		private static bool spritesLoaded = false;
		/// <summary>
		/// Counts Loaded's polls: 0 runs the main setup, 1 logs, 2 is an idle step, and any higher
		/// value runs the final tileset pass.
		/// </summary>
		private static int loadStage = 0;

		/// <summary>
		/// Set at the start of Init; the final stage of Loaded logs the time elapsed since then.
		/// </summary>
		private static TimeSpan startLoadTime;
		/// <summary>
		/// Polled until it returns true, doing a bounded piece of work on each call. The first call
		/// needs the fonts queued in Init to be present, because Get throws on a missing key. The
		/// final stage is reached on the fourth call at the earliest, and only that stage returns
		/// true.
		/// </summary>
		public static bool Loaded() {
			if (loadStage == 0) {
				var mainFont = Get<PixelFont>(AssetType.MainFontKeyboard);
				var mainFontXInput = Get<PixelFont>(AssetType.MainFontXInput);
				var mainFontXbox = Get<PixelFont>(AssetType.MainFontXbox);
				var mainFontNintendo = Get<PixelFont>(AssetType.MainFontNintendo);
				var mainFontPlayStation = Get<PixelFont>(AssetType.MainFontPlayStation);
				// The five input-specific main fonts are handed to Core together; the three fonts
				// fetched next only serve as fallbacks.
				Core.InitFonts(mainFont, mainFontXInput, mainFontXbox, mainFontNintendo, mainFontPlayStation);
				var mainFontJA = Get<PixelFont>(AssetType.MainFontJA);
				var mainFontKanji = Get<PixelFont>(AssetType.MainFontJAKanji);
				var mainFontDiacritics = Get<PixelFont>(AssetType.MainFontDiacritics);

				// Each fallback font is attached to every one of the five main fonts in the same
				// order, so all main fonts share one fallback chain.
				List<PixelFont> fallbackFonts = new List<PixelFont>();
				fallbackFonts.Add(mainFontJA);
				fallbackFonts.Add(mainFontKanji);
				fallbackFonts.Add(mainFontDiacritics);
				foreach (var fallbackFont in fallbackFonts) {
					mainFont.AddFallbackFont(fallbackFont);
					mainFontXInput.AddFallbackFont(fallbackFont);
					mainFontXbox.AddFallbackFont(fallbackFont);
					mainFontNintendo.AddFallbackFont(fallbackFont);
					mainFontPlayStation.AddFallbackFont(fallbackFont);
				}

				// These map loads come after Init has subscribed the Map.OnMapLoaded and
				// Tileset.OnTilesetLoaded handlers, so any maps and tilesets they raise are
				// recorded in Maps and in the tileset list for atlassing. Each result is also
				// stored under its own AssetType.
				assets[AssetType.OverworldIntro] = content.LoadMap("ow-intro.json");
				assets[AssetType.OverworldEarth] = content.LoadMap("ow-earth.json");
				assets[AssetType.OverworldWater] = content.LoadMap("ow-water.json");
				assets[AssetType.OverworldIce] = content.LoadMap("ow-ice.json");
				assets[AssetType.OverworldAir] = content.LoadMap("ow-air.json");
				assets[AssetType.OverworldFire] = content.LoadMap("ow-fire.json");
				assets[AssetType.OverworldPortalRealm] = content.LoadMap("portal-realm.json");
				assets[AssetType.OverworldBonus] = content.LoadMap("bonus-realm.json");
				assets[AssetType.MapElementalPrison] = content.LoadMap("elemental-prison.json");
				assets[AssetType.MapFinalFightYuzu] = content.LoadMap("oniff.json");
				assets[AssetType.MapFinalFightKiri] = content.LoadMap("oniff2.json");
				assets[AssetType.MapKiriTutorial1] = content.LoadMap("t-k1.json");
				assets[AssetType.MapKiriTutorial2] = content.LoadMap("t-k2.json");
				assets[AssetType.MapKiriTutorial3] = content.LoadMap("t-k3.json");
				assets[AssetType.MapKiriTutorial4] = content.LoadMap("t-k4.json");
				assets[AssetType.MapKiriTutorial5] = content.LoadMap("t-k5.json");
				assets[AssetType.MapErinTraining] = content.LoadMap("erin-training.json");
				assets[AssetType.MapKiriSummer] = content.LoadMap("cutscene-kiri-summer.json");
				assets[AssetType.MapKiriAutumn] = content.LoadMap("cutscene-kiri-autumn.json");
				assets[AssetType.MapKiriWinter] = content.LoadMap("cutscene-kiri-winter.json");
				assets[AssetType.MapKiriSpring] = content.LoadMap("cutscene-kiri-spring.json");
				assets[AssetType.MapOniCaveOutside] = content.LoadMap("oni-cave-outside.json");
				assets[AssetType.MapOniCaveInside] = content.LoadMap("oni-cave-inside.json");
				assets[AssetType.MapAkkoShop] = content.LoadMap("akko-shop-map.json");
				assets[AssetType.MapVillage] = content.LoadMap("village.json");
				assets[AssetType.MapVillageDance] = content.LoadMap("village-dance.json");
				assets[AssetType.MapIntermissionEarth] = content.LoadMap("intermission-earth.json");
				assets[AssetType.MapKiriAftermath] = content.LoadMap("cutscene-kiri-aftermath.json");
				assets[AssetType.MapVignetteYuzu] = content.LoadMap("vignette-yuzu.json");
				assets[AssetType.MapVignetteYuzuAkkoKiri] = content.LoadMap("akko-shop-vignette.json");
				assets[AssetType.MapVignetteAkkoKiriElder] = content.LoadMap("eldershouse-vignette.json");
				assets[AssetType.MapVignetteCatMerchant] = content.LoadMap("village-vignette.json");
				assets[AssetType.MapVignetteFoxling] = content.LoadMap("vignette-foxling.json");
				assets[AssetType.MapVignetteKyoLetter] = content.LoadMap("vignette-kyo.json");
				assets[AssetType.MapErinKaminoStinger] = content.LoadMap("erin-stinger.json");

				// Load character info
				Character.AddCharacter("Yuzu", Palette.GetPalette("dialog-yuzu"), AssetType.PortraitYuzu);
				// Each character is registered with a dialog palette looked up by name and the
				// AssetType of its portrait, which Init stored as a SubTexture. Foxling gets
				// AssetType.None.
				Character.AddCharacter("Kiri", Palette.GetPalette("dialog-kiri"), AssetType.PortraitKiri);
				Character.AddCharacter("Akko", Palette.GetPalette("dialog-akko"), AssetType.PortraitAkko);
				Character.AddCharacter("Ghost", Palette.GetPalette("dialog-ghost"), AssetType.PortraitGhost);
				Character.AddCharacter("Merchant", Palette.GetPalette("dialog-merchant"), AssetType.PortraitMerchant);
				// These two use PostcardCharacter with the default palette instead of a named
				// dialog palette.
				Character.AddCharacter(new PostcardCharacter("Yumi", "Yumi", Palette.DefaultPalette, AssetType.PortraitYumi));
				Character.AddCharacter(new PostcardCharacter("Yasunori", "Yasunori", Palette.DefaultPalette, AssetType.PortraitYasunori));
				Character.AddCharacter("Elder", Palette.GetPalette("dialog-elder"), AssetType.PortraitElder);
				Character.AddCharacter("Kamino", Palette.GetPalette("dialog-kamino"), AssetType.PortraitKamino);
				Character.AddCharacter("Erin", Palette.GetPalette("dialog-erin"), AssetType.PortraitErin);
				Character.AddCharacter("Benkei", Palette.GetPalette("dialog-benkei"), AssetType.PortraitBenkei);
				Character.AddCharacter("Musashi", Palette.GetPalette("dialog-musashi"), AssetType.PortraitMusashi);
				Character.AddCharacter("Kaguya", Palette.GetPalette("dialog-kaguya"), AssetType.PortraitKaguya);
				Character.AddCharacter("Kojiro", Palette.GetPalette("dialog-kojiro"), AssetType.PortraitKojiro);
				Character.AddCharacter("Nobunyaga", Palette.GetPalette("dialog-nobunyaga"), AssetType.PortraitNobunyaga);
				Character.AddCharacter("Foxling", Palette.GetPalette("dialog-foxling"), AssetType.None);
				// Aliases give extra lookup names to characters registered above; an alias names
				// an existing character first and the new name second, and one character here
				// receives two aliases.
				Character.AliasCharacter("Yumi", "Mom");
				Character.AliasCharacter("Yasunori", "Yasu");
				Character.AliasCharacter("Yasunori", "Dad");
				Character.AliasCharacter("Ghost", "Samurai");
				Character.AliasCharacter("Merchant", "Cat");
				Character.AliasCharacter("Benkei", "Earth");
				Character.AliasCharacter("Musashi", "Water");
				Character.AliasCharacter("Kaguya", "Ice");
				Character.AliasCharacter("Kojiro", "Air");
				Character.AliasCharacter("Nobunyaga", "Fire");

				// Load localization information
				Core.ChangeLanguage(DeviceConfig.GetLanguage());
				// The stage advances only after all of the setup above has finished, so an
				// exception here leaves loadStage at 0 and the next poll retries the whole stage.
				loadStage++;
			} else if (loadStage == 1) {
				// Stage 1 only logs. Stage 2 does nothing but advance, so the final stage runs one
				// poll later.
				Console.WriteLine("Loading minigame resources");
				loadStage++;
			} else if (loadStage == 2) {
				loadStage++;
			} else {
				//fit tilesets into atlas; do this now to avoid potential conflicts between loading thread atlas resizing and main thread renders, which would break tile rendering (caused by mid-reset atlas texture reference)
				TryFitTilesets();
				// Reports how full the tileset atlas is as a whole percentage rounded up with
				// Calc.Ceiling, followed by its pixel size and its free, used and total counts.
				var atlasUsed = Calc.Ceiling(Calc.Alpha(TilesetAtlas.Used, TilesetAtlas.Total, true) * 100).ToStringInvariant();
				Console.WriteLine("Tileset atlas: " + atlasUsed + "% used of " + TilesetAtlas.Atlas.Width.ToStringInvariant() + "x" + TilesetAtlas.Atlas.Height.ToStringInvariant() + " texture (" + TilesetAtlas.Free.ToStringInvariant() + " free, " + TilesetAtlas.Used.ToStringInvariant() + " used, " + TilesetAtlas.Total.ToStringInvariant() + " total)");
				// Item data is initialised only after the tileset atlas is complete.
				InventoryItemsExtensions.Init();
				Console.Write("Time to load: ");
				Console.WriteLine(Franca.Platform.Time - startLoadTime);
				TiledMapReader.DisplayCoinInfo();
				// Unsubscribing here stops later tileset loads from being added to the atlassing
				// list, which nothing processes after this stage.
				Tileset.OnTilesetLoaded -= StoreTilesetForAtlassing;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Matches the Tileset.OnTilesetLoaded signature. Only the tileset is kept; the JSON and
		/// tile properties are handled by the other handlers Init subscribes.
		/// </summary>
		private static void StoreTilesetForAtlassing(Tileset tileset, JVal json, List<TiledTileEntry> tileProps) {
			storedTilesetsForAtlassing.Add(tileset);
		}
		/// <summary>
		/// Runs in three passes. The first gathers the distinct base textures of all textured
		/// tilesets and makes sure each has a name. The second fits those tilesets into the atlas,
		/// largest first. The third unloads the gathered source textures from the content cache,
		/// after every fit has happened.
		/// </summary>
		private static void TryFitTilesets() {
			//dispose of any lingering memory from previous texture resize attempts
			HashSet<Texture> sourceTextures = new HashSet<Texture>();
			foreach (var ts in storedTilesetsForAtlassing) {
				if (ts.Texture == null) {
					continue;
				}
				// Gives each textured tileset a non-null name before the sort below orders by
				// TilesetName and before TryFitTileset may log it.
				ts.EnsureNonNullTilesetName();
				sourceTextures.Add(ts.Texture.BaseTexture);
			}
			// Sorts by (Width + 1) * Height in double arithmetic, then by name, so the fitting
			// order does not depend on the order tilesets were loaded. The +1 separates equal
			// areas: 64x32 gives 65 * 32 = 2080 and 32x64 gives 33 * 64 = 2112, so the narrower,
			// taller texture goes first. Tilesets without a texture are filtered out here, as in
			// the first pass.
			foreach (var ts in storedTilesetsForAtlassing.Where(t=>t.Texture!=null).OrderByDescending(t=>(t.Texture.Width+1d)*t.Texture.Height).ThenBy(t=>t.TilesetName)) {
				TryFitTileset(ts);
			}
			foreach (var texture in sourceTextures) {
				// Frees the cached source images once every tileset has been copied into the
				// atlas.
				content.Unload(texture); // clear cache
			}
		}
		/// <summary>
		/// Fits one tileset, growing the atlas until it fits. When the atlas is full, the shorter
		/// side is doubled, or the width when both sides are equal. For example, 2048x1024 becomes
		/// 2048x2048 and then 4096x2048. The method then calls itself again. It stops when TryFit
		/// succeeds, or throws once a doubled side would exceed the device's MaxTextureSize.
		/// </summary>
		private static void TryFitTileset(Tileset tileset) {
			if (tileset.Texture == null) {
				return;
			}
			if (!TilesetAtlas.TryFit(tileset)) {
				Console.WriteLine("Couldn't atlas tileset '" + tileset.TilesetName + "': atlas was full");
				int newWidth = TilesetAtlas.Atlas.Width;
				int newHeight = TilesetAtlas.Atlas.Height;
				if (newHeight < newWidth) {
					newHeight *= 2;
				} else {
					newWidth *= 2;
				}
				// The check happens before Resize, so the atlas never goes beyond the size the
				// graphics device supports; exceeding it is a hard failure rather than a skipped
				// tileset.
				if (newWidth > GraphicsDevice.Default.MaxTextureSize || newHeight > GraphicsDevice.Default.MaxTextureSize) {
					throw new InvalidOperationException("Tileset texture atlas exceeded maximum size");
				}
				Console.WriteLine("Resizing tileset atlas to " + newWidth.ToStringInvariant() + "x" + newHeight.ToStringInvariant());
				TilesetAtlas.Resize(newWidth, newHeight);
				TryFitTileset(tileset);
			}
		}

		/// <summary>
		/// Raises a distinct exception for each case: an unknown file key, a stored null, or a
		/// stored object that is not a T. Otherwise it returns the object cast to T.
		/// </summary>
		public static T GetMiniGameResource<T>(string file) where T : class {
			object resource;
			if (!miniGameAssets.TryGetValue(file, out resource)) {
				throw new Exception("Mini game asset not found: '" + file + "'");
			}
			if (resource == null) {
				throw new Exception("Mini game asset '" + file + "' was null");
			}
			var asType = resource as T;
			if (asType == null) {
				throw new Exception("Mini game asset '" + file + "' was not an instance of type " + typeof(T).Name + " but of type " + resource.GetType().Name);
			}
			return asType;
		}

		/// <summary>
		/// Wraps content.LoadMusic so that, once the track has loaded, its loop point from
		/// looppoints.txt is applied under the same file name that was requested.
		/// </summary>
		private static Music LoadMusic(string filename, AudioManager manager) {
			return content.LoadMusic(filename, mus => {
				SetLoopPoint(mus as Music, filename);
			}, manager);
		}

		/// <summary>
		/// A track with no entry in loopPoints gets TimeSpan.Zero. Only a non-zero loop point is
		/// logged. A non-Music asset, or a call made before loopPoints exists, leaves the track
		/// unchanged.
		/// </summary>
		private static void SetLoopPoint(Music mus, string filename) {
			if (mus == null || loopPoints == null) {
				return;
			}
			if (!loopPoints.TryGetValue(filename, out var loopPoint)) {
				loopPoint = TimeSpan.Zero;
			}
			mus.LoopTo = loopPoint;
			if (mus.LoopTo != TimeSpan.Zero) {
				Console.WriteLine(string.Format("Set loop point for music '{0}' to {1}", filename, mus.LoopTo));
			}
		}

		/// <summary>
		/// Starts every load and sets up all shared state. The order matters in places: the
		/// dictionaries and atlas are created before any load can call back into them, the loop
		/// points are parsed before any LoadMusic call, and spritesLoaded is set only after the
		/// last LoadSprite.
		/// </summary>
		public static void Init(ContentManager content, AudioContext audio) {
			startLoadTime = Platform.Time;
			int maxTexSize = content.GraphicsDevice.MaxTextureSize;
			Console.WriteLine("Maximum texture size is: " + maxTexSize.ToString());
			storedTilesetsForAtlassing = new List<Tileset>();
			// The tileset atlas is created empty here and filled only in the final stage of
			// Loaded.
			TilesetAtlas = new LargeTextureAtlas<Tileset>(4096, 2048, 256);
			Assets.content = content;
			Assets.Audio = audio;

			assets = new Dictionary<AssetType, object>();
			miniGameAssets = new Dictionary<string, object>();

			// Basic stuff that's needed pretty much instantly
			assets[AssetType.TexWipe] = Core.Content.LoadTexture("wipe.png");
			assets[AssetType.TexSplash1] = Core.Content.LoadTexture("splash1.jpg");
			assets[AssetType.TexSplash2] = Core.Content.LoadTexture("splash2.png");

			// Load Localization
			assets[AssetType.LanguageEN] = Core.Content.LoadLanguage("ralsafen_en.csv", "EN");
			assets[AssetType.LanguageJA] = Core.Content.LoadLanguage("ralsafen_ja.csv", "JA");
			assets[AssetType.LanguagePB] = Core.Content.LoadLanguage("ralsafen_pb.csv", "PB");
			// The voice-over language is not stored in assets; once it has loaded, its
			// GameLanguage object is wrapped in VO together with the content root and "vo".
			Core.Content.LoadLanguage("ralsafen_vo.csv", asset => {
				VO = new VoiceOver((GameLanguage)asset, content.ContentRoot, "vo");
			});

			// Prepare maps
			Maps = new Dictionary<string, Map>(StringHelper.CaseInsensitiveComparer);
			// Every map raised through Map.OnMapLoaded is indexed by its name, including the maps
			// loaded in Loaded's first stage.
			Map.OnMapLoaded += m => {
				Maps[m.MapName] = m;
			};
			// Handlers run in the order they were subscribed, so the tile property, slope, spike,
			// overworld and object-mapping readers all see a tileset before it is queued for
			// atlassing.
			Tileset.OnTilesetLoaded += TileInfo.GetTileProperties;
			Tileset.OnTilesetLoaded += SlopeInfo.GetTilesetSlopes;
			Tileset.OnTilesetLoaded += SpikeInfo.GetTilesetSpikes;
			Tileset.OnTilesetLoaded += OverworldInfo.GetTilesetOverworld;
			Tileset.OnTilesetLoaded += TileInfo.GetTilesetToObjectMapping;
			Tileset.OnTilesetLoaded += StoreTilesetForAtlassing;
			Core.CoinTile = new TileID(65535, 65535);

			content.Load<PalettesJson>("palettes.json");

			assets[AssetType.FxCrossfade] = content.Load<Effect>("crossfade.json");
			assets[AssetType.FxIndexed] = content.Load<Effect>("indexed.json");

			assets[AssetType.NTSCShadowMaskTexture] = content.LoadTexture("ntsc-shadow-mask.png", true, true, false);
			assets[AssetType.NTSCCRTEffect] = content.Load<Effect>("ntsc-crt.json");
			assets[AssetType.NTSCUtilEffect] = content.Load<Effect>("ntsc-util.json");
			assets[AssetType.NTSCGeneratorEffect] = content.Load<Effect>("ntsc-generator.json");
			assets[AssetType.NTSCDecoderEffect] = content.Load<Effect>("ntsc-decoder.json");

			assets[AssetType.KbPresetZXC] = content.LoadTexture("preset-zxc.png");
			assets[AssetType.KbPresetASD] = content.LoadTexture("preset-asd.png");
			assets[AssetType.KbPresetJKL] = content.LoadTexture("preset-jkl.png");
			assets[AssetType.KbPresetMods] = content.LoadTexture("preset-mods.png");
			assets[AssetType.KbPresetWASD] = content.LoadTexture("preset-wasd.png");

			FixedMaps = new List<Map>();

			assets[AssetType.Logo] = content.LoadTexture("logo.png");
			assets[AssetType.Cursor] = content.LoadTexture("cursor.png");
			assets[AssetType.Skipper] = content.LoadTexture("skip.png");
			assets[AssetType.HudBase] = content.LoadTexture("hud-base.png");
			assets[AssetType.KiTick] = content.LoadTexture("ki-tick.png");
			assets[AssetType.KiSpeed] = content.LoadTexture("ki-speed.png");

			// Clouds
			assets[AssetType.CloudsGui] = content.LoadTexture("clouds.png", a => {
				var tex = (Texture)a;
				assets[AssetType.CloudsGuiUpper] = new SubTexture(tex, new Rectangle(0, 0, tex.Width, tex.Height / 2));
				assets[AssetType.CloudsGuiLower] = new SubTexture(tex, new Rectangle(0, tex.Height / 2, tex.Width, tex.Height - tex.Height / 2));
			});

			// Titlescreen
			assets[AssetType.TitlescreenBackground] = content.LoadTexture("titlebg.png");
			assets[AssetType.TitlescreenLogo] = content.LoadTexture("titlelogo.tga");
			assets[AssetType.TitlescreenYuzu] = content.LoadTexture("titleyuzu.tga");
			assets[AssetType.TitlescreenAkkoKiri] = content.LoadTexture("titleakkokiri.tga");
			assets[AssetType.TitlescreenGuys] = content.LoadTexture("titleguys.tga");

			// Fonts
			assets[AssetType.MainFontKeyboard] = content.LoadPixelFont("font-pelteno-kb", "png");
			assets[AssetType.MainFontXInput] = content.LoadPixelFont("font-pelteno-xinput", "png");
			assets[AssetType.MainFontXbox] = content.LoadPixelFont("font-pelteno-xbox", "png");
			assets[AssetType.MainFontNintendo] = content.LoadPixelFont("font-pelteno-nintendo", "png");
			// The last controller font chooses between two files depending on a GpBindings flag.
			// Every other font has a fixed file.
			assets[AssetType.MainFontPlayStation] = content.LoadPixelFont(GpBindings.IsNativePlayStation ? "font-pelteno-sony-native" : "font-pelteno-sony", "png");
			assets[AssetType.MainFontJA] = content.LoadPixelFont("font-jfdotk14b", "png");
			assets[AssetType.MainFontJAKanji] = content.LoadPixelFont("font-jfdotk14b-kanji", "png");
			assets[AssetType.MainFontDiacritics] = content.LoadPixelFont("font-pelteno-diacritics", "png");
			// Both glyph tables are read directly from the content root by path, not through the
			// content manager.
			KbBindings.GlyphsFromJson(Platform.CombinePaths(content.ContentRoot, "font-pelteno-kb.json"));
			GpBindings.GlyphsFromJson(Platform.CombinePaths(content.ContentRoot, "font-gamepad-glyphs.json"));

			assets[AssetType.KiriArrows] = content.LoadTexture("kiri-arrows.png");

			// Load audio types + sfx/music
			MusicManager = RalsaFen.Audio.Music;
			SoundManager = RalsaFen.Audio.Effects;

			// Load music loop points
			loopPoints = new Dictionary<string, TimeSpan>(StringHelper.CaseInsensitiveComparer);
			try {
				var lines = File.ReadAllLines(Platform.CombinePaths(content.ContentRoot, "looppoints.txt"));
				foreach (var line in lines) {
					var spl = line.Split(new char[] { ':' }, 2);
					if (spl == null || spl.Length != 2) {
						continue;
					}
					var musName = spl[0];
					if (musName.IsNullOrEmpty(true)) {
						continue;
					}
					musName = musName.Trim();
					if (Calc.TryParseNumber(spl[1].Trim(), out double pos)) {
						loopPoints[musName] = TimeSpan.FromSeconds(pos);
					}
				}
			} catch {
				Console.WriteLine("Warning! Could not read 'looppoints.txt', music will not have loop points set!");
			}

			// SFX
			assets[AssetType.SfxMenu1] = content.LoadSound("menu1", SoundManager);
			assets[AssetType.SfxMenu2] = content.LoadSound("menu2", SoundManager);
			assets[AssetType.SfxMenu3] = content.LoadSound("menu3", SoundManager);
			assets[AssetType.SfxCoin] = content.LoadSound("coin", SoundManager);
			assets[AssetType.SfxJump] = content.LoadSound("jump", SoundManager);
			assets[AssetType.SfxStomp] = content.LoadSound("stomp", SoundManager);
			assets[AssetType.SfxBounce] = content.LoadSound("bounce", SoundManager);
			assets[AssetType.SfxWrong] = content.LoadSound("wrong", SoundManager);
			assets[AssetType.SfxShoot] = content.LoadSound("shoot", SoundManager);
			assets[AssetType.SfxReveal] = content.LoadSound("reveal", SoundManager);
			assets[AssetType.SfxDoorOpen] = content.LoadSound("door-open", SoundManager);
			assets[AssetType.SfxRockSmash] = content.LoadSound("rocksmash", SoundManager);
			assets[AssetType.SfxDeflect] = content.LoadSound("deflect", SoundManager);
			assets[AssetType.SfxSlam] = content.LoadSound("slam", SoundManager);
			assets[AssetType.SfxExplode] = content.LoadSound("explode", SoundManager);
			assets[AssetType.SfxTransition] = content.LoadSound("transition", SoundManager);
			assets[AssetType.SfxCash] = content.LoadSound("cash", SoundManager);
			assets[AssetType.SfxTick] = content.LoadSound("tick", SoundManager);
			assets[AssetType.SfxHit] = content.LoadSound("hit", SoundManager);
			assets[AssetType.SfxHit2] = content.LoadSound("hit2", SoundManager);
			assets[AssetType.SfxWhistle] = content.LoadSound("whistle", SoundManager);
			assets[AssetType.SfxPause] = content.LoadSound("pause", SoundManager);
			assets[AssetType.SfxDeath] = content.LoadSound("death2", SoundManager);
			assets[AssetType.SfxPowerDown] = content.LoadSound("powerdown", SoundManager);
			assets[AssetType.SfxPowerUp] = content.LoadSound("powerup", SoundManager);
			assets[AssetType.SfxPoof] = content.LoadSound("poof", SoundManager);
			assets[AssetType.SfxDash] = content.LoadSound("dash", SoundManager);
			assets[AssetType.SfxSplash] = content.LoadSound("splash", SoundManager);
			assets[AssetType.SfxSwim] = content.LoadSound("swim", SoundManager);
			assets[AssetType.SfxRoar] = content.LoadSound("roar", SoundManager);
			assets[AssetType.SfxShield] = content.LoadSound("shield", SoundManager);
			assets[AssetType.SfxButtonPress] = content.LoadSound("buttonpress", SoundManager);
			assets[AssetType.SfxThunk] = content.LoadSound("thunk", SoundManager);
			assets[AssetType.SfxBoot] = content.LoadSound("boot", SoundManager);
			assets[AssetType.SfxThrow] = content.LoadSound("throw", SoundManager);
			assets[AssetType.SfxSeasonChange] = content.LoadSound("seasonchange", SoundManager);
			assets[AssetType.SfxTimeSlow] = content.LoadSound("timeslow", SoundManager);
			assets[AssetType.SfxClick] = content.LoadSound("click", SoundManager);
			assets[AssetType.SfxMelee] = content.LoadSound("melee", SoundManager);
			assets[AssetType.SfxBladeDash] = content.LoadSound("blade-dash", SoundManager);
			assets[AssetType.SfxRisingStrike] = content.LoadSound("rising-strike", SoundManager);
			assets[AssetType.SfxDiveKick] = content.LoadSound("dive-kick", SoundManager);
			assets[AssetType.SfxKiSpeed] = content.LoadSound("kispeed", SoundManager);
			assets[AssetType.SfxPipe] = content.LoadSound("pipe", SoundManager);
			assets[AssetType.SfxDouse] = content.LoadSound("douse", SoundManager);
			assets[AssetType.SfxPing] = content.LoadSound("ping", SoundManager);
			assets[AssetType.SfxRisen] = content.LoadSound("risen", SoundManager);
			assets[AssetType.SfxShipCreak] = content.LoadSound("shipcreak", SoundManager);
			assets[AssetType.SfxBuzz] = content.LoadSound("buzz", SoundManager);
			assets[AssetType.SfxTeleportAppear] = content.LoadSound("tp_appear", SoundManager);
			assets[AssetType.SfxTeleportVanish] = content.LoadSound("tp_vanish", SoundManager);
			assets[AssetType.SfxBeamOn] = content.LoadSound("beam-on", SoundManager);
			assets[AssetType.SfxBeam] = content.LoadSound("beam", SoundManager);
			assets[AssetType.SfxBeamOff] = content.LoadSound("beam-off", SoundManager);
			assets[AssetType.SfxSlice] = content.LoadSound("slice", SoundManager);
			assets[AssetType.SfxBurning] = content.LoadSound("burning", SoundManager);
			assets[AssetType.SfxStoneScrape] = content.LoadSound("stonescrape", SoundManager);
			assets[AssetType.SfxGroundSlide] = content.LoadSound("groundslide", SoundManager);
			assets[AssetType.SfxSpinJump] = content.LoadSound("spinjump", SoundManager);
			assets[AssetType.SfxCloth] = content.LoadSound("cloth", SoundManager);
			assets[AssetType.SfxClothAndArmor] = content.LoadSound("cloth-armor", SoundManager);
			assets[AssetType.SfxSneeze] = content.LoadSound("sneeze", SoundManager);
			assets[AssetType.SfxYawn] = content.LoadSound("yawn", SoundManager);
			assets[AssetType.SfxGiggle] = content.LoadSound("giggle", SoundManager);
			assets[AssetType.SfxSlideOpen] = content.LoadSound("slide-open", SoundManager);
			assets[AssetType.SfxSlideClose] = content.LoadSound("slide-close", SoundManager);
			assets[AssetType.SfxScribble] = content.LoadSound("scribble", SoundManager);

			// Music
			assets[AssetType.MusFestival] = LoadMusic("festival", MusicManager);
			assets[AssetType.MusVictory] = LoadMusic("victory", MusicManager);
			assets[AssetType.MusDeath] = LoadMusic("death", MusicManager);
			assets[AssetType.MusTown] = LoadMusic("town", MusicManager);
			assets[AssetType.MusShop] = LoadMusic("shop", MusicManager);
			assets[AssetType.MusChild] = LoadMusic("child", MusicManager);
			// This track is loaded through content.LoadMusic directly rather than the LoadMusic
			// wrapper, so no loop point from looppoints.txt is applied to it.
			assets[AssetType.MusInvincible] = content.LoadMusic("invincibility", MusicManager);
			assets[AssetType.MusCredits] = LoadMusic("credits", MusicManager);
			assets[AssetType.MusArcade] = LoadMusic("arcade", MusicManager);
			// Boss (Oni)
			assets[AssetType.MusOniFight] = LoadMusic("oni_fight", MusicManager);
			assets[AssetType.MusMiniGameA] = LoadMusic("minigame", MusicManager);
			assets[AssetType.MusMiniGameB] = LoadMusic("minigame2", MusicManager);
			assets[AssetType.MusOniCrisis] = LoadMusic("oni_cutscene", MusicManager);
			// Title themes
			assets[AssetType.MusThemeYuzu] = LoadMusic("yuzu", MusicManager);
			assets[AssetType.MusThemeKiri] = LoadMusic("kiri", MusicManager);
			assets[AssetType.MusThemeKiri2] = LoadMusic("kiri2", MusicManager);
			assets[AssetType.MusThemeAkko] = LoadMusic("akko", MusicManager);
			// Word Themes
			assets[AssetType.MusIntroWorld] = LoadMusic("stage", MusicManager);
			assets[AssetType.MusEarthWorld] = LoadMusic("stage_earth", MusicManager);
			assets[AssetType.MusIceWorld] = LoadMusic("stage_ice", MusicManager);
			assets[AssetType.MusAirWorld] = LoadMusic("stage_air", MusicManager);
			assets[AssetType.MusHaunted] = LoadMusic("stage_haunted", MusicManager);
			assets[AssetType.MusBoss] = LoadMusic("stage_boss", MusicManager);
			assets[AssetType.MusCave] = LoadMusic("stage_cave", MusicManager);
			assets[AssetType.MusUnderwater] = LoadMusic("stage_underwater", MusicManager);
			assets[AssetType.MusWaterWorld] = LoadMusic("stage_water", MusicManager);
			assets[AssetType.MusFireWorld] = LoadMusic("stage_fire", MusicManager);
			assets[AssetType.MusIntroOverworld] = LoadMusic("overworld", MusicManager);
			assets[AssetType.MusEarthOverworld] = LoadMusic("overworld_earth", MusicManager);
			assets[AssetType.MusWaterOverworld] = LoadMusic("overworld_water", MusicManager);
			assets[AssetType.MusIceOverworld] = LoadMusic("overworld_ice", MusicManager);
			assets[AssetType.MusAirOverworld] = LoadMusic("overworld_air", MusicManager);
			assets[AssetType.MusFireOverworld] = LoadMusic("overworld_fire", MusicManager);

			assets[AssetType.MusCrickets] = LoadMusic("crickets", MusicManager);

			// Cuts the sheet into 16x16 frames, row by row and left to right within each row. A
			// 64x32 sheet gives 2 rows of 4, so 8 frames. Pixels beyond the last whole 16-pixel
			// cell are ignored. The Sprite is stored only inside the callback, so CoinTileSprite
			// exists only after this texture has loaded.
			content.LoadTexture("coin-tile.png", (coinAsset) => {
				List<SubTexture> frames = new List<SubTexture>();
				Texture tex = (Texture)coinAsset;
				int rows = tex.Height / 16;
				int columns = tex.Width / 16;
				for (int j = 0; j < rows; j++) {
					for (int i = 0; i < columns; i++) {
						frames.Add(new SubTexture(tex, new Rectangle(i * 16, j * 16, 16, 16)));
					}
				}
				assets[AssetType.CoinTileSprite] = new Sprite(1, 1, frames);
			});

			// Cut into 16x16 frames in the same order as the coin tile above; TicketSprite appears
			// only after this texture has loaded.
			content.LoadTexture("ticket.png", (ticketAsset) => {
				List<SubTexture> frames = new List<SubTexture>();
				Texture tex = (Texture)ticketAsset;
				int rows = tex.Height / 16;
				int columns = tex.Width / 16;
				for (int j = 0; j < rows; j++) {
					for (int i = 0; i < columns; i++) {
						frames.Add(new SubTexture(tex, new Rectangle(i * 16, j * 16, 16, 16)));
					}
				}
				assets[AssetType.TicketSprite] = new Sprite(1, 1, frames);
			});

			assets[AssetType.TexCircleMask] = content.LoadTexture("circle-mask.png", true, true);
			assets[AssetType.DialogBoxRope] = content.LoadTexture("dialogbox-rope.png", true, true);
			assets[AssetType.KabukiCrowd] = content.LoadTexture("kabuki-crowd.png");
			assets[AssetType.KabukiCurtains] = content.LoadTexture("kabuki-curtains.png");
			// Three 16x16 cells are taken from the cursor sheet: the top-left, the one to its
			// right, and the one below the top-left.
			content.LoadTexture("advancecursor.png", (cursorTex) => {
				assets[AssetType.AdvanceCursorDown] = new SubTexture((Texture)cursorTex, new Rectangle(0, 0, 16, 16));
				assets[AssetType.AdvanceCursorNext] = new SubTexture((Texture)cursorTex, new Rectangle(16, 0, 16, 16));
				assets[AssetType.AdvanceCursorUp] = new SubTexture((Texture)cursorTex, new Rectangle(0, 16, 16, 16));
			});
			// Each portrait is wrapped whole in a SubTexture. The characters registered in Loaded
			// refer to these keys.
			assets[AssetType.PortraitYuzu] = new SubTexture(content.LoadTexture("portrait-yuzu.png"));
			assets[AssetType.PortraitKiri] = new SubTexture(content.LoadTexture("portrait-kiri.png"));
			assets[AssetType.PortraitAkko] = new SubTexture(content.LoadTexture("portrait-akko.png"));
			assets[AssetType.PortraitGhost] = new SubTexture(content.LoadTexture("portrait-ghost.png"));
			assets[AssetType.PortraitMerchant] = new SubTexture(content.LoadTexture("portrait-merchant.png"));
			assets[AssetType.PortraitYumi] = new SubTexture(content.LoadTexture("portrait-yumi.png"));
			assets[AssetType.PortraitYasunori] = new SubTexture(content.LoadTexture("portrait-yasunori.png"));
			assets[AssetType.PortraitElder] = new SubTexture(content.LoadTexture("portrait-elder.png"));
			assets[AssetType.PortraitKamino] = new SubTexture(content.LoadTexture("portrait-kamino.png"));
			assets[AssetType.PortraitErin] = new SubTexture(content.LoadTexture("portrait-erin.png"));
			assets[AssetType.PortraitBenkei] = new SubTexture(content.LoadTexture("portrait-benkei.png"));
			assets[AssetType.PortraitMusashi] = new SubTexture(content.LoadTexture("portrait-musashi.png"));
			assets[AssetType.PortraitKaguya] = new SubTexture(content.LoadTexture("portrait-kaguya.png"));
			assets[AssetType.PortraitKojiro] = new SubTexture(content.LoadTexture("portrait-kojiro.png"));
			assets[AssetType.PortraitNobunyaga] = new SubTexture(content.LoadTexture("portrait-nobunyaga.png"));

			// Load ALL sprites as atlas'd spritesheet
			spriteInfo = new List<SpriteInfo>();

			// YUZU
			// Yuzu base sprites
			LoadSprite("yuzu", AssetType.YuzuDefaultSprite, 1, 2);
			LoadSprite("yuzu-shark", AssetType.YuzuSharkSprite, 1, 2);
			LoadSprite("yuzu-shark2", AssetType.YuzuSharkWaterWalkSprite, 1, 2);
			LoadSprite("yuzu-earth", AssetType.YuzuEarthSprite, 1, 2);
			LoadSprite("yuzu-fox", AssetType.YuzuFoxSprite, 1, 1);
			LoadSprite("yuzu-snow", AssetType.YuzuSnowSprite, 1, 2);
			LoadSprite("yuzu-armor", AssetType.YuzuArmorSprite, 1, 2);
			LoadSprite("yuzu-bird", AssetType.YuzuBirdSprite, 1, 2);
			LoadSprite("yuzu-dragon", AssetType.YuzuDragonSprite, 1, 2);
			LoadSprite("yuzu-injured", AssetType.YuzuInjuredSprite, 1, 1);
			LoadSprite("yuzu-snowball", AssetType.YuzuIceProjectileSprite, 1, 1);
			LoadSprite("yuzu-fireball", AssetType.YuzuFireballSprite, 1, 1);
			LoadSprite("yuzu-armor-spear", AssetType.YuzuSpearSprite, 2, 1);
			// Yuzu boots
			LoadSprite("bootie-yuzu", AssetType.YuzuBootSprite, 1, 2);
			LoadSprite("bootie-yuzu-armor", AssetType.YuzuArmorBootSprite, 1, 2);
			LoadSprite("bootie-yuzu-bird", AssetType.YuzuBirdBootSprite, 1, 2);
			LoadSprite("bootie-yuzu-dragon", AssetType.YuzuDragonBootSprite, 1, 2);
			LoadSprite("bootie-yuzu-earth", AssetType.YuzuEarthBootSprite, 1, 2);
			LoadSprite("bootie-yuzu-fox", AssetType.YuzuFoxBootSprite, 1, 2);
			LoadSprite("bootie-yuzu-shark", AssetType.YuzuSharkBootSprite, 1, 2);
			LoadSprite("bootie-yuzu-snow", AssetType.YuzuSnowBootSprite, 1, 2);
			// YUZU SPECIAL
			LoadSprite("overworld-yuzu", AssetType.YuzuOverworldSprite, 1, 2, false);

			// KIRI
			// Kiri base sprites
			LoadSprite("kiri", AssetType.KiriSprite, 1, 2);
			LoadSprite("kiri-snorkel", AssetType.KiriSnorkelSprite, 1, 2);
			LoadSprite("kiri-stealth", AssetType.KiriStealthSprite, 1, 2);
			LoadSprite("kiri-fox", AssetType.KiriFoxSprite, 1, 1);
			// Kiri special powerups
			LoadSprite("bootie-kiri", AssetType.KiriBootSprite, 1, 2);
			LoadSprite("bootie-kiri-snorkel", AssetType.KiriSnorkelBootSprite, 1, 2);
			LoadSprite("bootie-kiri-stealth", AssetType.KiriStealthBootSprite, 1, 2);
			LoadSprite("bootie-kiri-fox", AssetType.KiriFoxBootSprite, 1, 2);
			LoadSprite("kiri-injured", AssetType.KiriInjuredSprite, 1, 2);
			// Kiri special
			LoadSprite("overworld-kiri", AssetType.KiriOverworldSprite, 1, 2, false);
			// KIRI SCARF
			LoadSprite("kiri-scarf", AssetType.KiriScarfSprite, 1, 2);
			LoadSprite("bootie-kiri-scarf", AssetType.KiriScarfBootSprite, 1, 2);

			// AKKO
			LoadSprite("akko", AssetType.AkkoSprite, 1, 2);

			// ENEMIES
			LoadSprite("pango", AssetType.PangoSprite, 1, 2);
			LoadSprite("beetle-ground", AssetType.BeetleSprite, 1, 1);
			LoadSprite("beetle-air", AssetType.FlyingBeetleSprite, 1, 1);
			LoadSprite("karakasa", AssetType.KarakasaSprite, 1, 2);
			LoadSprite("bootie-kara", AssetType.BootKasaSprite, 1, 2);
			LoadSprite("door", AssetType.DoorSprite, 1, 2);
			LoadSprite("small-lamp", AssetType.SmallLampSprite, 1, 1);
			LoadSprite("ghost-happy", AssetType.GhostSpriteHappy, 1, 1);
			LoadSprite("ghost-bossy", AssetType.GhostSpriteBossy, 1, 1);
			LoadSprite("ghost-shady", AssetType.GhostSpriteShady, 1, 1);
			LoadSprite("ghost-grumpy", AssetType.GhostSpriteGrumpy, 1, 1);
			LoadSprite("ghost-muddly", AssetType.GhostSpriteMuddly, 1, 1);
			LoadSprite("ghost-shiny", AssetType.GhostSpriteShiny, 1, 1);
			LoadSprite("ghost-blechy", AssetType.GhostSpriteBlechy, 1, 1);
			LoadSprite("ghost-grinny", AssetType.GhostSpriteGrinny, 1, 1);
			LoadSprite("ghost-raspby", AssetType.GhostSpriteRaspby, 1, 1);
			LoadSprite("ghost-angy", AssetType.GhostSpriteAngy, 1, 1);
			LoadSprite("ghost-blinky", AssetType.GhostSpriteBlinky, 1, 1);
			LoadSprite("ghost-creepy", AssetType.GhostSpriteCreepy, 1, 1);
			LoadSprite("bootie", AssetType.BootieSprite, 1, 1);
			LoadSprite("lantern", AssetType.LanternMonsterSprite, 1, 2);
			LoadSprite("hornet", AssetType.HornetSprite, 1, 1);
			LoadSprite("hornet-nest", AssetType.HornetNestSprite, 2, 2);
			LoadSprite("skeleton", AssetType.SkeletonSprite, 1, 2);
			LoadSprite("porcupine", AssetType.PorcupineSprite, 1, 1);
			LoadSprite("tanuki-ninja", AssetType.TanukiNinjaSprite, 1, 2);
			LoadSprite("tanuki-well", AssetType.TanukiWellSprite, 1, 2);
			LoadSprite("tanuki-kunai", AssetType.TanukiKunaiSprite, 1, 1);
			LoadSprite("tanuki-shuriken", AssetType.TanukiShurikenSprite, 1, 1);
			LoadSprite("ice-1x1-left", AssetType.IceL1x1, 1, 1, false);
			LoadSprite("ice-1x1-right", AssetType.IceR1x1, 1, 1, false);
			LoadSprite("ice-1x2-left", AssetType.IceL1x2, 1, 2, false);
			LoadSprite("ice-1x2-right", AssetType.IceR1x2, 1, 2, false);
			LoadSprite("ice-2x1-left", AssetType.IceL2x1, 2, 1, false);
			LoadSprite("ice-2x1-right", AssetType.IceR2x1, 2, 1, false);
			LoadSprite("ice-2x2-left", AssetType.IceL2x2, 2, 2, false);
			LoadSprite("ice-2x2-right", AssetType.IceR2x2, 2, 2, false);
			LoadSprite("moving-platform-2x1", AssetType.MovingPlatform2x1, 2, 1, false);
			LoadSprite("moving-platform-3x1", AssetType.MovingPlatform3x1, 3, 1, false);
			LoadSprite("moving-platform-4x1", AssetType.MovingPlatform4x1, 4, 1, false);
			LoadSprite("snowmonkey", AssetType.SnowMonkeySprite, 1, 2);
			LoadSprite("snowmonkey-ground", AssetType.SnowMonkeyGroundedSprite, 1, 2);
			LoadSprite("snowball", AssetType.SnowballSprite, 1, 1);
			LoadSprite("coconut", AssetType.CoconutSprite, 1, 1);
			LoadSprite("skull", AssetType.SkullSprite, 1, 1);
			LoadSprite("barrel", AssetType.BoomBarrelSprite, 2, 1);
			LoadSprite("foxling", AssetType.FoxlingSprite, 1, 1);
			LoadSprite("foxling-delivery", AssetType.FoxlingDeliverySprite, 1, 1);
			LoadSprite("foxling-delivery-2", AssetType.FoxlingTaiyakiSprite, 1, 1);

			// POWERUPS
			LoadSprite("powerup-earth", AssetType.EarthPowerUpSprite, 1, 1);
			LoadSprite("powerup-invuln", AssetType.SuperPowerUpSprite, 1, 1);
			LoadSprite("powerup-pelteno", AssetType.PeltenoPowerUpSprite, 1, 1);
			LoadSprite("powerup-ice", AssetType.IcePowerUpSprite, 1, 1);
			LoadSprite("powerup-air", AssetType.AirPowerUpSprite, 1, 1);
			LoadSprite("powerup-fire", AssetType.FirePowerUpSprite, 1, 1);
			LoadSprite("powerup-water", AssetType.WaterPowerUpSprite, 1, 1);
			LoadSprite("powerup-armor", AssetType.ArmorPowerUpSprite, 1, 1);
			LoadSprite("powerup-onigiri", AssetType.OnigiriPowerUpSprite, 1, 1);
			LoadSprite("powerup-stealth", AssetType.StealthPowerUpSprite, 1, 1);
			LoadSprite("powerup-taiyaki", AssetType.TaiyakiPowerUpSprite, 1, 1);
			LoadSprite("powerup-snorkel", AssetType.SnorkelPowerUpSprite, 1, 1);
			LoadSprite("powerup-scarf", AssetType.ScarfPowerUpSprite, 1, 1);

			// Tile-like objects
			LoadSprite("bangblock", AssetType.BangBlockSprite, 1, 1);
			LoadSprite("coin", AssetType.CoinSprite, 1, 1);

			// Fish
			LoadSprite("crab", AssetType.CrabSprite, 1, 1);
			LoadSprite("carp", AssetType.CarpSprite, 1, 1);
			LoadSprite("archer", AssetType.ArcherSprite, 1, 2);
			LoadSprite("arrow", AssetType.ArrowSprite, 1, 1);
			LoadSprite("dropshadow", AssetType.DropshadowSprite, 2, 1);

			// Tori
			LoadSprite("tori-b", AssetType.ToriBgSprite, 5, 7);
			LoadSprite("tori-f", AssetType.ToriFgSprite, 6, 7);
			LoadSprite("tori-end-b", AssetType.ToriEndBgSprite, 5, 7);
			LoadSprite("tori-end-f", AssetType.ToriEndFgSprite, 6, 7);

			// Villagers
			LoadSprite("villager1", AssetType.Villager1Sprite, 1, 2);
			LoadSprite("villager2", AssetType.Villager2Sprite, 1, 2);
			LoadSprite("villager3", AssetType.Villager3Sprite, 1, 2);
			LoadSprite("villager4", AssetType.Villager4Sprite, 1, 2);
			LoadSprite("villager5", AssetType.Villager5Sprite, 1, 2);
			LoadSprite("villager6", AssetType.Villager6Sprite, 1, 2);
			LoadSprite("villager7", AssetType.Villager7Sprite, 1, 2);
			LoadSprite("villager8", AssetType.Villager8Sprite, 1, 2);

			// Villagers custom
			LoadSprite("villager-body-f", AssetType.VillagerBodyFSprite, 1, 2);
			LoadSprite("villager-body-m", AssetType.VillagerBodyMSprite, 1, 2);

			LoadSprite("villager-head-01", AssetType.VillagerHead01Sprite, 1, 2);
			LoadSprite("villager-head-02", AssetType.VillagerHead02Sprite, 1, 2);
			LoadSprite("villager-head-03", AssetType.VillagerHead03Sprite, 1, 2);
			LoadSprite("villager-head-04", AssetType.VillagerHead04Sprite, 1, 2);
			LoadSprite("villager-head-05", AssetType.VillagerHead05Sprite, 1, 2);
			LoadSprite("villager-head-06", AssetType.VillagerHead06Sprite, 1, 2);
			LoadSprite("villager-head-07", AssetType.VillagerHead07Sprite, 1, 2);
			LoadSprite("villager-head-08", AssetType.VillagerHead08Sprite, 1, 2);
			LoadSprite("villager-head-09", AssetType.VillagerHead09Sprite, 1, 2);
			LoadSprite("villager-head-10", AssetType.VillagerHead10Sprite, 1, 2);
			LoadSprite("villager-head-11", AssetType.VillagerHead11Sprite, 1, 2);
			LoadSprite("villager-head-12", AssetType.VillagerHead12Sprite, 1, 2);

			LoadSprite("tengu", AssetType.TenguSprite, 1, 2);
			LoadSprite("puffer1", AssetType.PufferfishSprite, 1, 1);
			LoadSprite("puffer2", AssetType.PufferAggroSprite, 1, 1);
			LoadSprite("stone-lantern1", AssetType.StoneLanternBlueSprite, 2, 3);
			LoadSprite("stone-lantern2", AssetType.StoneLanternOrngSprite, 2, 3);
			LoadSprite("big-pango", AssetType.BigPangoSprite, 2, 2);

			LoadSprite("kappa-fire", AssetType.KappaFireSprite, 1, 2);
			LoadSprite("kappa-water", AssetType.KappaWaterSprite, 1, 2);
			LoadSprite("kasha", AssetType.KashaSprite, 2, 2);
			LoadSprite("kasha-cloud", AssetType.KashaCloudSprite, 2, 1);

			LoadSprite("air-block", AssetType.AirBlockSprite, 1, 1);
			LoadSprite("bounceshroom", AssetType.BounceShroomSprite, 1, 1);
			LoadSprite("button", AssetType.ButtonSprite, 1, 1);
			LoadSprite("button-fringe", AssetType.ButtonFringeSprite, 1, 1);
			LoadSprite("falling-block", AssetType.FallingBlockSprite, 1, 1);
			LoadSprite("treasure", AssetType.TreasureChestSprite, 1, 1);
			LoadSprite("rokurokumi", AssetType.RokurokumiSprite, 2, 2);
			LoadSprite("overworld-soldier", AssetType.SoldierOverworldSprite, 1, 2, false);
			LoadSprite("arena-reward", AssetType.ArenaChestSprite, 1, 1);

			LoadSprite("item-armor", AssetType.ItemIconArmor, 1, 1);
			LoadSprite("item-cloud", AssetType.ItemIconCloud, 1, 1);
			LoadSprite("item-taiyaki", AssetType.ItemIconTaiyaki, 1, 1);

			LoadSprite("stagbeetle", AssetType.StagBeetleSprite, 1, 1);
			LoadSprite("stagbeetle-air", AssetType.FlyingStagBeetleSprite, 1, 1);
			LoadSprite("boulder", AssetType.BoulderSprite, 1, 1);
			LoadSprite("crane1", AssetType.CraneSprite, 2, 1);
			LoadSprite("crane2", AssetType.CraneBgSprite, 2, 1);
			LoadSprite("tanuki-kite", AssetType.FlyingTanukiSprite, 1, 2);
			LoadSprite("ghostblock", AssetType.GhostBlockSprite, 1, 1);
			LoadSprite("chest10", AssetType.MemoryChest10Sprite, 1, 2);
			LoadSprite("chest20", AssetType.MemoryChest20Sprite, 1, 2);
			LoadSprite("chest30", AssetType.MemoryChest30Sprite, 1, 2);
			LoadSprite("onibi", AssetType.OnibiSprite, 1, 2);
			LoadSprite("tanuki-arcade", AssetType.TanukiArcadeSprite, 1, 2);
			LoadSprite("mallet", AssetType.MalletSprite, 4, 3);
			LoadSprite("spearman", AssetType.SpearmanSprite, 1, 2);
			LoadSprite("weird-yuzu", AssetType.WeirdYuzuSprite, 1, 2);

			LoadSprite("hm-armor", AssetType.HMArmorSprite, 1, 2);
			LoadSprite("hm-barrel", AssetType.HMBarrelSprite, 2, 2);
			LoadSprite("hm-cushion", AssetType.HMCushionStackSprite, 2, 1);
			LoadSprite("hm-cushion1", AssetType.HMCushion1Sprite, 2, 1);
			LoadSprite("hm-cushion2", AssetType.HMCushion2Sprite, 2, 1);
			LoadSprite("hm-cushion3", AssetType.HMCushion3Sprite, 2, 1);
			LoadSprite("hm-hearth", AssetType.HMHearthSprite, 2, 4);
			LoadSprite("hm-screen1", AssetType.HMScreenSprite, 4, 3);
			LoadSprite("hm-shogi", AssetType.HMShogiSprite, 2, 1);
			LoadSprite("hm-statue1", AssetType.HMStatue1Sprite, 2, 2);
			LoadSprite("hm-statue2", AssetType.HMStatue2Sprite, 2, 2);
			LoadSprite("hm-statue3", AssetType.HMStatue3Sprite, 2, 1);
			LoadSprite("hm-sword1", AssetType.HMSword1Sprite, 2, 2);
			LoadSprite("hm-sword2", AssetType.HMSword2Sprite, 1, 2);
			LoadSprite("hm-table", AssetType.HMTable1Sprite, 2, 1);
			LoadSprite("hm-table1", AssetType.HMTable2Sprite, 2, 1);

			LoadSprite("villager_dev01", AssetType.DevAllieSprite, 1, 2);
			LoadSprite("villager_dev02", AssetType.DevAnthonySprite, 1, 2);
			LoadSprite("villager_dev03", AssetType.DevDarkfrySprite, 1, 2);
			LoadSprite("villager_dev04", AssetType.DevEnikoSprite, 1, 2);
			LoadSprite("villager_dev05", AssetType.DevJoycesSprite, 1, 2);
			LoadSprite("villager_dev06", AssetType.DevLizSprite, 1, 2);
			LoadSprite("villager_dev07", AssetType.DevNjordSprite, 1, 2);
			LoadSprite("villager_dev08", AssetType.DevRennelixSprite, 1, 2);
			LoadSprite("villager_dev09", AssetType.DevColapsoSprite, 1, 2);
			LoadSprite("villager_dev10", AssetType.DevEdSprite, 1, 2);
			LoadSprite("villager_dev11", AssetType.DevHopeSprite, 1, 2);
			LoadSprite("villager_dev12", AssetType.DevJoshSprite, 1, 2);
			LoadSprite("villager_dev13", AssetType.DevManuelaSprite, 1, 2);
			LoadSprite("villager_dev14", AssetType.DevTaldezoSprite, 1, 2);
			LoadSprite("villager_dev15", AssetType.DevZentadexSprite, 1, 2);
			LoadSprite("villager_dev16", AssetType.DevCaldavelSprite, 1, 2);
			LoadSprite("villager_dev17", AssetType.DevCadeSprite, 1, 2);
			LoadSprite("villager_dev18", AssetType.DevGarySprite, 1, 2);
			LoadSprite("villager_dev19", AssetType.DevBrinolorSprite, 1, 2);

			// BOSSES
			LoadSprite("bigborgor", AssetType.BigBorgorSprite, 1, 2);
			// A false sixth argument keeps the sprite out of the shared atlas; LoadSprite gives it
			// its own texture as soon as its image has loaded.
			LoadSprite("ghostsamurai", AssetType.GhostLordSprite, 1, 2, true, false);
			LoadSprite("cat-merchant", AssetType.CatMerchantSprite, 1, 2, true, false);
			LoadSprite("oni", AssetType.OniSprite, 4, 7, true, false);
			LoadSprite("akko-yuzu-catch", AssetType.AkkoYuzuCatchSprite, 1, 2, true, false);
			LoadSprite("dance-akko", AssetType.AkkoDanceSprite, 1, 2, true, false);
			LoadSprite("dance-yuzu", AssetType.YuzuDanceSprite, 1, 2, true, false);
			LoadSprite("dance-kiri", AssetType.KiriDanceSprite, 1, 2, true, false);
			LoadSprite("dance-villager1", AssetType.Villager1DanceSprite, 1, 2, true, false);
			LoadSprite("dance-villager2", AssetType.Villager2DanceSprite, 1, 2, true, false);
			LoadSprite("dance-villager3", AssetType.Villager3DanceSprite, 1, 2, true, false);
			LoadSprite("dance-villager4", AssetType.Villager4DanceSprite, 1, 2, true, false);
			LoadSprite("dance-villager5", AssetType.Villager5DanceSprite, 1, 2, true, false);
			LoadSprite("dance-villager6", AssetType.Villager6DanceSprite, 1, 2, true, false);
			LoadSprite("dance-villager7", AssetType.Villager7DanceSprite, 1, 2, true, false);
			LoadSprite("dance-villager8", AssetType.Villager8DanceSprite, 1, 2, true, false);
			LoadSprite("bootie-big", AssetType.BigBossBootieSprite, 4, 5, true, false);
			LoadSprite("bootie-big-key", AssetType.BigBossBootieKeySprite, 3, 2, true, false);
			LoadSprite("ghostarmor", AssetType.GhostArmorSprite, 1, 2, true, false);
			LoadSprite("elder", AssetType.ElderSprite, 1, 2, true, false);
			LoadSprite("kamino", AssetType.KaminoSprite, 1, 2, true, false);
			LoadSprite("erin", AssetType.ErinSprite, 1, 2, true, false);
			LoadSprite("cat-wagon", AssetType.CatWagonSprite, 5, 4, true, false);
			LoadSprite("benkei", AssetType.BenkeiSprite, 2, 2, true, false);
			LoadSprite("musashi", AssetType.MusashiSprite, 1, 2, true, false);
			LoadSprite("kaguya", AssetType.KaguyaSprite, 1, 2, true, false);
			LoadSprite("kaguya-beam", AssetType.MoonBeamSprite, 2, 4, true, false);
			LoadSprite("nobunyaga", AssetType.NobunyagaSprite, 1, 2, true, false);
			LoadSprite("kojiro", AssetType.KojiroSprite, 1, 2, true, false);
			LoadSprite("kojiro-apple", AssetType.KojiroAppleSprite, 5, 5, true, false);
			LoadSprite("arcadecab", AssetType.ArcadeCabFrontSprite, 1, 2, true, false);
			LoadSprite("kiri-akko", AssetType.KiriAkkoSprite, 2, 2, true, false);
			LoadSprite("kyo-letter", AssetType.KyoLetterSprite, 2, 2, true, false);
			LoadSprite("goblin-guide", AssetType.GoblinGuideSprite, 1, 2, true, false);

			// PARTICLES
			LoadSprite("particle-ball", AssetType.ParticleBall, 1, 1);
			LoadSprite("particle-explosion", AssetType.ParticleExplosion, 3, 3);
			LoadSprite("particle-powdn", AssetType.ParticlePowerDown, 3, 3);
			LoadSprite("particle-powup", AssetType.ParticlePowerUp, 3, 3);
			LoadSprite("particle-spin-bounce", AssetType.ParticleSpinBounce, 4, 2);
			LoadSprite("particle-slam", AssetType.ParticleSlam, 4, 1);
			LoadSprite("particle-stomppoof-small", AssetType.ParticleStompPoofSmall, 4, 4);
			LoadSprite("particle-stomppoof-large", AssetType.ParticleStompPoofLarge, 4, 6);
			LoadSprite("particle-coin-bounce", AssetType.ParticleCoinBounce, 1, 2);
			LoadSprite("particle-coin-pickup", AssetType.ParticleCoinPickup, 3, 3);
			LoadSprite("particle-akko-missile", AssetType.ParticleAkkoMissile, 1, 1);
			LoadSprite("particle-akko-missileh", AssetType.ParticleAkkoMissileH, 1, 1);
			LoadSprite("particle-akko-missile-poof", AssetType.ParticleAkkoMissilePoof, 1, 1);
			LoadSprite("particle-ghostlord-poof", AssetType.ParticleGhostLordPoof, 2, 2);
			LoadSprite("particle-fireball-poof", AssetType.ParticleFireballPoof, 1, 1);
			LoadSprite("particle-spear-vanish", AssetType.ParticleSpearVanish, 7, 2);
			LoadSprite("particle-big-pango-dust", AssetType.ParticleBigPangoDust, 2, 2);
			LoadSprite("particle-kiri-srk", AssetType.ParticleKiriShoryuken, 6, 8);
			// Very large sprites like this one are kept out of the shared atlas, so they do not
			// grow the packed texture.
			LoadSprite("particle-kiri-eightway", AssetType.ParticleKiriEightway, 48, 48, true, false);
			LoadSprite("particle-ep-gate", AssetType.ParticleElePrisonGate, 1, 1);
			LoadSprite("particle-orb-earth", AssetType.ParticleOrbEarth, 8, 9, true, false);
			LoadSprite("particle-orb-water", AssetType.ParticleOrbWater, 8, 9, true, false);
			LoadSprite("particle-orb-ice", AssetType.ParticleOrbIce, 8, 9, true, false);
			LoadSprite("particle-orb-air", AssetType.ParticleOrbAir, 8, 9, true, false);
			LoadSprite("particle-orb-fire", AssetType.ParticleOrbFire, 8, 9, true, false);
			LoadSprite("particle-beam-target", AssetType.ParticleBeamTarget, 4, 1, true, false);
			LoadSprite("particle-cloud-dissipate", AssetType.ParticleCloudDissipate, 4, 3);
			LoadSprite("particle-spellbreak", AssetType.ParticleSpellBreak, 14, 14, true, false);
			LoadSprite("particle-kojiro-eightway", AssetType.ParticleKojiroEightway, 48, 48, true, false);
			LoadSprite("particle-dust", AssetType.ParticleDust, 3, 1);
			LoadSprite("particle-checkpoint", AssetType.ParticleCheckpoint, 4, 5);

			// UI
			LoadSprite("dialogbox", AssetType.DialogBox, 1, 1, true, false);
			LoadSprite("dialogbox-noportrait", AssetType.DialogBoxNoPortrait, 1, 1, true, false);
			LoadSprite("window", AssetType.Window, 1, 1, true, false);
			LoadSprite("postcard", AssetType.Postcard, 1, 1, true, false);
			LoadSprite("postcard-shadow", AssetType.PostcardShadow, 1, 1, true, false);
			LoadSprite("stamps", AssetType.Stamp, 2, 2, true, false);
			LoadSprite("stamp-icons", AssetType.StampIcon, 2, 2, true, false);
			LoadSprite("savecard", AssetType.SaveCard, 1, 1, true, false);

			// Spritesheet atlas includes sprites requested AFTER all have successfully loaded, so there may be remainder(s)
			spritesLoaded = true;
			// If every queued image has already loaded, this call packs the atlas now; otherwise
			// PackSprites returns early, and the image callback that finishes last does the
			// packing.
			PackSprites();

			// These images are loaded as plain textures after the sprite queue has closed, so they
			// are never part of the sprite atlas.
			assets[AssetType.HighResYuzu] = content.LoadTexture("yuzu.jpg");
			assets[AssetType.HighResKiri] = content.LoadTexture("kiri.jpg");
			assets[AssetType.HighResAkko] = content.LoadTexture("akko.jpg");
		}

		/// <summary>Loads and/or updates indexed sprites.</summary>
		/// <param name="file">Filename, without extension, of the sprite to load from disk.</param>
		private static void LoadSprite(string file, AssetType type, int sizeX, int sizeY, bool canMirror = true, bool packIntoAtlas = true, bool hasIdle = false) {
			if (packIntoAtlas) {
				spriteInfo.Add(new SpriteInfo(
					type, new Size(sizeX, sizeY), canMirror,
					content.Load<IndexedImage>((file + ".png").ToLowerInvariant(), imgAsset => {
						PackSprites();
					})
				));
			} else {
				SpriteInfo info;
				info = default(SpriteInfo);
				info = new SpriteInfo(
					type, new Size(sizeX, sizeY), canMirror,
					content.Load<IndexedImage>((file + ".png").ToLowerInvariant(), imgAsset => {
						var indexedAsset = (IndexedImage)imgAsset;
						var resultTexture = new Texture(indexedAsset.Pixels, false, false);
						LoadSpriteAnims(info, (SubTexture)resultTexture, indexedAsset.ResultingPalettes);
					})
				);
			}
		}

		/// <summary>
		/// Builds the shared sprite atlas, and only once: spritesLoaded must be set and every
		/// queued image must report Loaded. Each image's full size becomes a rectangle at (0,0);
		/// RectanglePacker.FitLowestPowerOf2 places all of them; each image's pixels are copied
		/// onto one Canvas at its slot; and a single Texture made from that Canvas is shared by
		/// every sprite through its own SubTexture.
		/// </summary>
		private static void PackSprites() {
			if (!spritesLoaded) {
				return;
			}
			// One image that has not finished loading defers the whole pack; that image's own
			// callback calls this method again.
			foreach (var info in spriteInfo) {
				if (!info.Image.Loaded) {
					return;
				}
			}
			List<Rectangle> rectangles = new List<Rectangle>();
			for (int i = 0; i < spriteInfo.Count; i++) {
				var sprite = spriteInfo[i].Image;
				rectangles.Add(new Rectangle(0, 0, sprite.Width, sprite.Height));
			}
			RectanglePacker packer = RectanglePacker.FitLowestPowerOf2(rectangles);
			var results = packer.Items;

			Console.WriteLine("Creating {0}x{1} size sprite atlas", packer.Size.Width, packer.Size.Height);
			var tex = new Canvas(packer.Size.Width, packer.Size.Height);
			var usedRectArea = 0;
			for (int i = 0; i < spriteInfo.Count; i++) {
				// Index i of the packer's results is taken as the slot for spriteInfo[i], so the
				// rectangle list must be built in the same order as spriteInfo.
				var rect = results[i];
				spriteInfo[i].Image.Pixels.SetPixelData(tex, new Point(rect.Left, rect.Top));
				// The summed rectangle areas are set against the full canvas area to log how much
				// of the atlas the sprites actually cover.
				usedRectArea += rect.Width * rect.Height;
			}
			var percentage = (Math.Round(Calc.Alpha(usedRectArea, ((double)tex.Width) * tex.Height, true), 2) * 100);
			Console.WriteLine("Sprite atlas is {0}% allocated", percentage);

			var atlasTexture = new Texture(tex, false, false, true);
			for (int i = 0; i < spriteInfo.Count; i++) {
				var rect = results[i];
				var info = spriteInfo[i];

				var resultTexture = new SubTexture(atlasTexture,
					new Rectangle(rect.Left, rect.Top, rect.Width, rect.Height)
				);
				// Each sprite's animations are loaded against its own region of the shared atlas
				// texture, using the palettes its indexed image produced.
				LoadSpriteAnims(spriteInfo[i], resultTexture, info.Image.ResultingPalettes);
			}
			// Cleared before spriteInfo becomes null, so any image callback that fires afterwards
			// returns at the first check instead of iterating a null list.
			spritesLoaded = false;

			// Unload DISK resources, we dont need them anymore
			for (int i = 0; i < spriteInfo.Count; i++) {
				// The indexed images are unloaded only after every sprite's pixels have been
				// copied and its file name has been passed to LoadSpriteAnims.
				content.Unload(spriteInfo[i].Image);
			}
			spriteInfo.Clear();
			spriteInfo = null;
		}

		/// <summary>
		/// Loads the animation atlas named after the sprite image's file without its extension
		/// ("yuzu.png" gives "yuzu") and lays it over the given texture. Once that has loaded, it
		/// stores a PackedSprite under info.Type with the size, palettes and mirroring flag taken
		/// from info.
		/// </summary>
		private static void LoadSpriteAnims(SpriteInfo info, SubTexture texture, Palette[] palettes) {
			content.LoadAtlas(Platform.GetFileNameWithoutExtension(info.Image.Filename), atlasAsset => {
				var anims = (AnimationAtlas)atlasAsset;
				assets[info.Type] = new PackedSprite(anims, info.Size.Width, info.Size.Height, palettes) {
					CanMirror = info.CanMirror
				};
			}, texture);
		}

		/// <summary>
		/// Uses the same three checks as Get but returns false instead of throwing: when the key is
		/// missing, when the stored value is null, or when the value is not a T.
		/// </summary>
		public static bool Has<T>(AssetType asset) where T : class {
			if (!assets.TryGetValue(asset, out var assetobj)) {
				return false;
			}
			if (assetobj == null) {
				return false;
			}
			var asType = assetobj as T;
			if (asType == null) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Throws a distinct message for a missing key, a stored null, or a value of the wrong
		/// type, and names both the requested and the actual type. A key whose load callback has
		/// not run yet counts as missing.
		/// </summary>
		public static T Get<T>(AssetType asset) where T : class {
			if (!assets.TryGetValue(asset, out var assetobj)) {
				throw new Exception("Asset not found: " + asset.GetName());
			}
			if (assetobj == null) {
				throw new Exception("Asset " + asset.GetName() + " was null");
			}
			var asType = assetobj as T;
			if (asType == null) {
				throw new Exception("Asset " + asset.GetName() + " was not an instance of type " + typeof(T).Name + " but of type " + assetobj.GetType().Name);
			}
			return asType;
		}

		/// <summary>
		/// Get throws rather than returning null, so the catch is what turns a missing or
		/// wrong-typed sound into a console message with no sound played.
		/// </summary>
		public static void PlaySound(AssetType asset, double volume = 1f, double pitch = 1f) {
			try {
				var snd = Assets.Get<Sound>(asset);
				if (snd != null) {
					snd.Play(volume, pitch);
				}
			} catch (Exception ex) {
				Console.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// Looks the destination's map name up in Maps case-insensitively. A null name logs a
		/// warning and returns null; an unknown name returns null without logging.
		/// </summary>
		public static Map GetMap(ZoneDestination z) {
			if (z.MapName == null) {
				Console.WriteLine("Warning! Tried to GetMap for ZoneDestination with MapName == null");
				return null;
			}
			if (!Maps.TryGetValue(z.MapName, out var map)) {
				return null;
			}
			return map;
		}
		/// <summary>
		/// Tries the name as given, then with its extension removed, so "village.json" finds a map
		/// named "village". Both lookups ignore case. A null name logs a warning and returns null.
		/// </summary>
		public static Map GetMap(string name) {
			if (name == null) {
				Console.WriteLine("Warning! Tried to GetMap for string name == null");
				return null;
			}
			if (!Maps.TryGetValue(name, out var map)) {
				if (!Maps.TryGetValue(Platform.RemoveExtension(name), out map)) {
					return null;
				}
			}
			return map;
		}

		/// <summary>
		/// Needs the OverworldIntro map, which is stored only during Loaded's first stage; called
		/// before then, Get throws.
		/// </summary>
		public static OverworldState DefaultOverworldState(PlayerType player) {
			return new OverworldState(
				player,
				Assets.Get<Map>(AssetType.OverworldIntro).MakeInstance(player),
				1
			);
		}
	}
}
