/*
 * Holds one save file's progress: counters, flags and suppressed cutscenes shared by the game,
 * plus a PlayerGameState for each player type. Most per-player properties read from whichever
 * player ActivePlayer selects. The constructor builds a fresh game from the default player states,
 * derives GameFileHash from the postcard palette and seeds Random with that hash. Load(JVal) then
 * overwrites these fields from a BinJson tree, and Save writes them back. A snapshot of the active
 * player's state can be serialized to bytes and restored later, one snapshot at a time, and the
 * static Load rejects demo saves and saves older than the minimum supported version.
 */
using System;
using System.Collections.Generic;
using Franca;

namespace RalsaFen
{
    public class GameState : ISavable, ILoadable<GameState>
    {
        /// <summary>
        /// The minimum version a save may carry and still load. It is also passed to
        /// DeviceConfig.GetCurrentVersion and stands in when a save's version string does not
        /// parse.
        /// </summary>
        private static readonly Version latestSupportedGameVersion = new Version("0.2.1.0");
        /// <summary>
        /// Written into every save. Load treats saves at version 1 or below as older than the
        /// HauntedHeistUnlocked flag and adds that flag to them.
        /// </summary>
        private static readonly int latestSaveVersion = 2;
        /// <summary>
        /// Starting PlayerState for each player type. Its keys also decide which PlayerGameState
        /// entries the constructor creates and which ones Load fills in when a save lacks them.
        /// </summary>
        public static Dictionary<PlayerType, PlayerState> DefaultPlayerStates
            = new Dictionary<PlayerType, PlayerState>() {
                { PlayerType.Yuzu, PlayerState.YuzuDefault },
                { PlayerType.Kiri, PlayerState.KiriDefault },
            };
        /// <summary>
        /// Fallback postcard colors, used when the palette's colors cannot be looked up or when a
        /// save yields a default PaletteColors value.
        /// </summary>
        public static readonly Sprites.Palette.PaletteColors DefaultPostcardColors = new Sprites.Palette.PaletteColors(
            Color.Transparent,
            Color.FromHex("111d35"),
            Color.FromHex("df1700"),
            Color.FromHex("29adff"),
            Color.FromHex("afcfff"),
            Color.FromHex("8f0027")
        );
        public static List<int> PostcardPaperColors = new List<int>() { 57 };
        public static List<int> PostcardStripeColors = new List<int>() { 11, 54 };
        public static List<int> PostcardStampColors = new List<int>() { 86 };
        public static List<string> DefaultSwitchTypes = new List<string>() {
            "earth",
            "water",
            "ice",
            "air",
            "fire",
        };
        // Used to track what has been suppressed across lives.
        private HashSet<string> suppressedCutscenes;
        /// <summary>
        /// The single snapshot slot: SavePlayerState() fills it and RestoreSavedPlayerState()
        /// empties it, and null means no snapshot is pending.
        /// </summary>
        private byte[] savedPlayerState = null;
        /// <summary>
        /// Records which player owns the snapshot, so the restore goes back to that player even if
        /// ActivePlayer has changed since.
        /// </summary>
        private PlayerType savedPlayerStatePlayer;

        /// <summary>
        /// The constructor gives every key of DefaultPlayerStates an entry here, so ActiveState can
        /// find the default players.
        /// </summary>
        public Dictionary<PlayerType, PlayerGameState> Players { get; private set; }
        public VehicleState PlayerVehicle
        {
            get => ActiveState.Vehicle;
            set => ActiveState.Vehicle = value;
        }
        public int Coins { get; set; }
        public int Tickets { get; set; }
        /// <summary>
        /// Switch-block state belongs to each player, so swapping players swaps which switches are
        /// on.
        /// </summary>
        public HashSet<string> SwitchBlocks => ActiveState.SwitchBlocks;
        public HashSet<string> Flags { get; private set; }
        /// <summary>
        /// The per-player properties below go through this lookup, so changing ActivePlayer
        /// switches vehicle, super state, overworld and inventory at once. A player type with no
        /// entry in Players throws here.
        /// </summary>
        public PlayerGameState ActiveState => Players[ActivePlayer];
        public PlayerType ActivePlayer { get; set; }
        public PlayerState Player
        {
            get => ActiveState.State;
            set => ActiveState.State = value;
        }
        public Entities.SuperState Super => ActiveState.Super;
        public OverworldStateCollection OverworldStates => ActiveState.OverworldStates;
        public OverworldState CurrentOverworld => ActiveState.CurrentOverworld;
        public InventoryState Inventory => ActiveState.Inventory;
        /// <summary>
        /// CalculateGameFileHash derives this from the postcard palette and stamps, and it seeds
        /// Random when a save stores no generator.
        /// </summary>
        public int GameFileHash { get; private set; }
        public int Stamp { get; set; }
        public int StampIcon { get; set; }
        public Sprites.Palette PostcardPalette { get; set; }
        public string Filename { get; set; }
        public UtcDate Date { get; set; }
        public RNG Random { get; private set; }
        public bool ArcadeRevive { get; set; }
        public bool InLevelInventory { get; set; }
        /// <summary>
        /// Warping is allowed when there is no current overworld.
        /// </summary>
        public bool CanWarp => CurrentOverworld == null
                                 ? true
                                 : CurrentOverworld.CanWarp;
        public bool IsSteamNextFestDemo { get; private set; }
        public Version GameVersion { get; private set; }
        public int SaveVersion { get; private set; }

        /// <summary>
        /// Keeps the formatted date string together with the Date it came from, so
        /// GetSaveDateString only reformats when Date changes.
        /// </summary>
        private Tuple<UtcDate, string> cachedSaveDate = null;

        public GameState(Sprites.Palette postcardPalette)
        {
            GameVersion = DeviceConfig.GetCurrentVersion(latestSupportedGameVersion);
            SaveVersion = latestSaveVersion;
            IsSteamNextFestDemo = false;
            Flags = new HashSet<string>(StringHelper.CaseInsensitiveComparer);
            this.suppressedCutscenes = new HashSet<string>(StringHelper.CaseInsensitiveComparer);
            this.ActivePlayer = PlayerType.Yuzu;
            this.ArcadeRevive = false;
            this.InLevelInventory = true;
            Players = new Dictionary<PlayerType, PlayerGameState>();
            foreach (PlayerType type in DefaultPlayerStates.Keys)
            {
                Players[type] = new PlayerGameState(type,
                                                    Assets.DefaultOverworldState(type),
                                                    GetDefaultState(type));
            }
            // New games start with this flag. Load replaces Flags wholesale, so it adds the flag
            // again only for old saves.
            Flags.Add("HauntedHeistUnlocked");

            this.PostcardPalette = postcardPalette;
            Sprites.Palette.UpdatePaletteTexture();
            // Stamp and StampIcon are still 0 here, so for a fresh game the hash, and with it the
            // Random seed, depends only on the postcard palette.
            GameFileHash = CalculateGameFileHash(PostcardPalette,
                                                 Stamp,
                                                 StampIcon);
            Random = new RNG(GameFileHash);
        }

        /// <summary>
        /// Snapshots the active player's state into the single slot. A second call without a
        /// restore overwrites the first snapshot after printing the warning.
        /// </summary>
        public void SavePlayerState()
        {
            if (savedPlayerState != null)
            {
                Console.WriteLine("Warning! Replacing saved player state without restoring first!");
            }
            savedPlayerState = SavePlayerState(ActiveState);
            savedPlayerStatePlayer = ActivePlayer;
        }

        /// <summary>
        /// Does nothing when no snapshot is pending. After a restore the slot is cleared, so a
        /// second call is a no-op.
        /// </summary>
        public void RestoreSavedPlayerState()
        {
            if (savedPlayerState == null) return;
            RestorePlayerState(savedPlayerState, savedPlayerStatePlayer);
            savedPlayerState = null;
        }

        /// <summary>
        /// Decodes bytes made by SavePlayerState(PlayerGameState) into a JVal and loads them into
        /// the PlayerGameState that Core.GameState holds for the given player, reusing that object
        /// rather than replacing it.
        /// </summary>
        public void RestorePlayerState(byte[] state, PlayerType player)
        {
            JVal savedPlayerState;
            using (var stream = new System.IO.MemoryStream(state))
            {
                var reader = new BinJsonReader();
                savedPlayerState = reader.Read(stream);
            }
            Core.GameState.Players[player].Load(savedPlayerState, true);
        }

        /// <summary>
        /// Serializes the state with a BinJsonWriter over a memory stream and returns the stream's
        /// bytes, which RestorePlayerState reads back.
        /// </summary>
        public static byte[] SavePlayerState(PlayerGameState state)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                using (var writer = new BinJsonWriter(stream))
                {
                    state.Save(writer);
                    stream.Flush();
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// Falls back to YuzuDefault for any player type missing from DefaultPlayerStates.
        /// </summary>
        private PlayerState GetDefaultState(PlayerType type)
        {
            PlayerState state;
            if (!DefaultPlayerStates.TryGetValue(type, out state))
            {
                state = PlayerState.YuzuDefault;
            }
            return state;
        }

        public bool HasFlag(string flag)
        {
            return Flags.Contains(flag);
        }

        public string GetLevelIndicatorString()
        {
            if (CurrentOverworld == null) return "?-?";
            return CurrentOverworld.GetCurrentLevelIndicatorString();
        }

        public string GetWorldIndicatorString()
        {
            if (CurrentOverworld == null) return "W?";
            return CurrentOverworld.GetWorldIndicatorString();
        }

        /// <summary>
        /// Suppressed cutscenes are stored per player as "&lt;cutscene&gt;
        /// $ForPlayer:&lt;player&gt;", so suppressing one for one player leaves it playing for the
        /// other.
        /// </summary>
        private string GetPlayerQualifiedCutsceneName(string cutscene)
        {
            string forPlayerStr = StringCache.ToStringCached(ActivePlayer, (int)ActivePlayer);
            return StringCache.Format("{0} $ForPlayer:{1}", cutscene, forPlayerStr);
        }

        public void SuppressCutscene(string cutscene)
        {
            suppressedCutscenes.Add(GetPlayerQualifiedCutsceneName(cutscene));
        }

        /// <summary>
        /// Takes the already qualified form, such as an entry from GetSuppressedCutscenesCopy, and
        /// adds no player suffix itself.
        /// </summary>
        public void UnsuppressCutscene(string playerQualifiedCutsceneName)
        {
            suppressedCutscenes.Remove(playerQualifiedCutsceneName);
        }

        public bool IsSuppressedCutscene(string cutscene)
        {
            return suppressedCutscenes.Contains(GetPlayerQualifiedCutsceneName(cutscene));
        }

        public bool IsSuppressedCutsceneQualified(string playerQualifiedCutsceneName)
        {
            return suppressedCutscenes.Contains(playerQualifiedCutsceneName);
        }

        /// <summary>
        /// Returns a new list, so a caller can iterate it while suppressing or unsuppressing
        /// entries.
        /// </summary>
        public List<string> GetSuppressedCutscenesCopy()
        {
            List<string> copy = new List<string>();
            suppressedCutscenes.AddTo(copy);
            return copy;
        }

        public bool IsSwitchBlockActive(string switchType)
        {
            // A global override makes every switch type count as active.
            if (Core.SwitchBlockOverride) return true;
            return this.SwitchBlocks.Contains(switchType);
        }

        /// <summary>
        /// Only ActivePlayer changes, and every property built on ActiveState follows it.
        /// </summary>
        public void SwapPlayer(PlayerType type, bool force = false)
        {
            if (ActivePlayer == type && !force) return;

            ActivePlayer = type;
        }

        public void UnlockKiriMoves()
        {
            if (Flags == null) return;
            Flags.Add("KiriHasRefresh");
            Flags.Add("KiriHasOneTwoStrike");
            Flags.Add("KiriHasShoryuken");
            Flags.Add("KiriHasDiveKick");
            Flags.Add("KiriHasEightWay");
        }

        /// <summary>
        /// With no filename the game is written as unnamed.sav. The name is resolved to a full path
        /// by Paths.GetFullSavePath, and the writer is disposed when the using block ends.
        /// </summary>
        public void Save()
        {
            string filename = Filename;
            if (filename.IsNullOrEmpty(true))
            {
                Console.WriteLine("Warning! GameState has no filename, saving as \"unnamed.sav\"");
                filename = "unnamed.sav";
            }
            filename = Paths.GetFullSavePath(filename);
            using (var writer = new BinJsonWriter(filename))
            {
                Save(writer);
            }
        }

        /// <summary>
        /// Builds a fresh GameState and overwrites it from the JSON. It returns null for demo saves
        /// and for saves older than latestSupportedGameVersion, while a save whose version string
        /// does not parse counts as that minimum and passes. A non-empty filename argument takes
        /// precedence over the name stored in the save.
        /// </summary>
        public static GameState Load(string filename, JVal json, Sprites.Palette postcard)
        {
            var state = new GameState(postcard);
            state.Load(json);
            if (state.IsSteamNextFestDemo)
            {
                Console.WriteLine($"Save '{filename}' was a Steam Next Fest demo save and so could not be loaded");
                return null;
            }
            if (state.GameVersion < latestSupportedGameVersion)
            {
                Console.WriteLine($"Save '{filename}' was version {StringCache.ToStringCached(state.GameVersion)} but only version {StringCache.ToStringCached(latestSupportedGameVersion)} and up is supported");
                return null;
            }
            // An empty argument takes the Filename read from the save, and unnamed.sav is used
            // only when that is null.
            if (filename.IsNullOrEmpty(false)) filename = state.Filename ?? "unnamed.sav";
            state.Filename = filename;
            return state;
        }

        /// <summary>
        /// Writes the current time rather than Date, and the running version rather than the loaded
        /// GameVersion, so a resave records when and by which version it was written. The demo flag
        /// is written only when set, and Load reads a missing one as false.
        /// </summary>
        public void Save(BinJsonWriter writer)
        {
            using (writer.OpenObject())
            {
                Sprites.Palette.PaletteColors postcardColors;
                // A palette whose colors cannot be looked up is saved with the default postcard
                // colors.
                if (!Sprites.Palette.TryGetPaletteColors(PostcardPalette, out postcardColors))
                {
                    postcardColors = DefaultPostcardColors;
                }
                writer.Write("Date", UtcDate.Now.ToString());
                writer.Write("Filename", Filename ?? "");
                writer.Write("Coins", Coins);
                writer.Write("Tickets", Tickets);
                writer.Write("Flags", Flags);
                writer.Write("SuppressedCutscenes", suppressedCutscenes);
                writer.Write("ActivePlayer", StringCache.ToStringCached(ActivePlayer, (int)ActivePlayer));
                writer.Write("Random", Random);
                writer.Write("ArcadeRevive", ArcadeRevive);
                writer.Write("InLevelInventory", InLevelInventory);
                using (writer.OpenObject("Players"))
                {
                    foreach (var kvp in Players)
                    {
                        kvp.Value.Save(writer, StringCache.ToStringCached(kvp.Key, (int)kvp.Key));
                    }
                }
                writer.Write("Stamp", Stamp);
                writer.Write("StampIcon", StampIcon);
                postcardColors.Save(writer, "PostcardPalette");
                writer.Write("GameFileHash", GameFileHash);
                writer.Write("GameVersion", StringCache.ToStringCached(DeviceConfig.GetCurrentVersion(latestSupportedGameVersion)));
                writer.Write("SaveVersion", latestSaveVersion);
                if (IsSteamNextFestDemo)
                {
                    writer.Write("IsSteamNextFestDemo", true);
                }
            }
        }

        public bool HasInventoryItems => Inventory != null
                                         && Inventory.Contents != null
                                         && Inventory.Contents.Count > 0;

        /// <summary>
        /// The player type whose snapshot is pending, or null when there is none.
        /// </summary>
        public PlayerType? SavedTemporaryPlayerState
        {
            get
            {
                if (savedPlayerState == null) return null;
                return savedPlayerStatePlayer;
            }
        }

        /// <summary>
        /// Throws SaveCorruptionException when the root or its Players member is not an object.
        /// Order matters: the palette is registered before GameFileHash is computed from it, and
        /// GameFileHash is set before Random, which uses it as the fallback seed.
        /// </summary>
        public GameState Load(JVal json)
        {
            if (!json.IsObject)
            {
                throw new SaveCorruptionException("GameState must be an object");
            }
            // An absent or unparseable version becomes latestSupportedGameVersion, so the static
            // Load does not reject such saves.
            if (!Version.TryParse(json.GetString("GameVersion", ""),
                                 out Version gameVersion))
            {
                gameVersion = latestSupportedGameVersion;
            }
            GameVersion = gameVersion;
            SaveVersion = json.GetInt("SaveVersion", latestSaveVersion);
            IsSteamNextFestDemo = json.GetBool("IsSteamNextFestDemo", false);
            Stamp = json.GetInt("Stamp");
            StampIcon = json.GetInt("StampIcon");
            var postcardColors = new Sprites.Palette.PaletteColors().Load(json["PostcardPalette"]);
            // A missing palette yields the default struct value, which is replaced by the default
            // postcard colors.
            if (postcardColors == default(Sprites.Palette.PaletteColors))
            {
                postcardColors = DefaultPostcardColors;
            }
            PostcardPalette = Sprites.Palette.RegisterPalette(postcardColors);
            GameFileHash = json.GetInt("GameFileHash",
                                       CalculateGameFileHash(PostcardPalette,
                                                             Stamp,
                                                             StampIcon));
            if (!UtcDate.TryParse(json.GetString("Date", ""), out UtcDate date))
            {
                date = UtcDate.Now;
            }
            Date = date;
            // Keeps a Filename already set on this instance and reads the stored one only when it
            // is null.
            Filename = Filename ?? json.GetString("Filename", "");
            Coins = json.GetInt("Coins");
            Tickets = json.GetInt("Tickets");
            // These sets are rebuilt case-insensitively, matching the sets made by the
            // constructor.
            Flags = new HashSet<string>(json.GetStrings("Flags"), StringHelper.CaseInsensitiveComparer);
            suppressedCutscenes = new HashSet<string>(json.GetStrings("SuppressedCutscenes"), StringHelper.CaseInsensitiveComparer);
            ActivePlayer = json.GetEnum<PlayerType>("ActivePlayer", PlayerType.Yuzu, true);
            Random = json.GetRNG("Random", new RNG(GameFileHash));
            ArcadeRevive = json.GetBool("ArcadeRevive");
            InLevelInventory = json.GetBool("InLevelInventory", true);
            if (!json["Players"].IsObject)
            {
                throw new SaveCorruptionException("GameState.Players must be an object");
            }
            // Each entry replaces the constructor's PlayerGameState for its type, and player types
            // absent from the save keep their constructor defaults.
            foreach (var kvp in json["Players"].Pairs)
            {
                PlayerType type = StringCache.FromStringCached(kvp.Key, PlayerType.Yuzu, true);
                var playerState = new PlayerGameState(type)
                                            .Load(kvp.Value);
                Players[type] = playerState;
            }
            // Makes sure every default player type has an entry. A loaded state equal to
            // YuzuDefault is swapped for the type's own default: for Kiri it becomes KiriDefault,
            // and for Yuzu it stays YuzuDefault.
            foreach (PlayerType type in DefaultPlayerStates.Keys)
            {
                if (!Players.ContainsKey(type))
                {
                    Players[type] = new PlayerGameState(type,
                                                        Assets.DefaultOverworldState(type),
                                                        GetDefaultState(type));
                }
                else if (Players[type].State == PlayerState.YuzuDefault)
                {
                    Players[type].State = GetDefaultState(type);
                }
            }
            // Flags was just replaced from the file, and saves at version 1 or below were written
            // before the constructor added this flag, so it is added here.
            if (SaveVersion <= 1)
            {
                Flags.Add("HauntedHeistUnlocked");
            }
            Sprites.Palette.UpdatePaletteTexture();
            return this;
        }

        /// <summary>
        /// Puts stamp in the low 16 bits and stampIcon in the high bits: stamp 3 with stampIcon 2
        /// gives 3 | 131072 = 131075. It then folds in the packed value of palette entries 0 to 15
        /// by repeated multiply-and-add. The same palette and stamps always give the same hash, and
        /// a stamp of 65536 or more overlaps the icon bits.
        /// </summary>
        public static int CalculateGameFileHash(Sprites.Palette postcardPalette,
                                                int stamp,
                                                int stampIcon)
        {
            Sprites.Palette.PaletteColors postcardColors;
            if (!Sprites.Palette.TryGetPaletteColors(postcardPalette, out postcardColors))
            {
                postcardColors = DefaultPostcardColors;
            }
            int hash = stamp | (stampIcon << 16);
            for (int i = 0; i < 16; i++)
            {
                hash = hash * -1521134295 + postcardColors[i].Packed;
            }
            return hash;
        }

        /// <summary>
        /// Formats Date in local time as two lines, year-month-day and then hours:minutes, and
        /// caches the result until Date changes.
        /// </summary>
        public string GetSaveDateString()
        {
            if (cachedSaveDate == null || cachedSaveDate.Item1 != Date)
            {
                cachedSaveDate = new Tuple<UtcDate, string>(
                    Date,
                    ((DateTime)Date).ToLocalTime().ToString("yyyy-MM-dd\nHH:mm")
                );
            }
            return cachedSaveDate.Item2;
        }
    }
}
