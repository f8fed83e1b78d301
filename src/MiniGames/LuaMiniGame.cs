/*
 * Runs a Lua minigame script inside the host game and exposes the host's drawing, audio, input,
 * tilemap, sprite, surface and resource services to it. The constructor appends wrapper functions
 * to the script source, and Update and Render then drive the script through those wrappers:
 * resources load first, the first Render calls init, each Update delivers queued input and then
 * calls update, and each Render calls render. Resources are registered by LoadLuaResource, filled
 * in asynchronously by FinishLoadingLuaResources, and read by the typed GetLua* getters. Maps,
 * sprites and surfaces made at run time live in per-instance tables keyed by increasing integer
 * IDs that the script holds. Any script error is stored, reported through OnError, and from then
 * on Render shows it instead of running the script.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Franca;
using Franca.Audio;
using KeraLua;
using RalsaFen.Maps;
using RalsaFen.Sprites;
using RalsaFen.Localization;


using Platform = Franca.Platform;
using Time = RalsaFen.Time;

namespace RalsaFen.MiniGames
{
    public class LuaMiniGame : MiniGame
    {
        /// <summary>
        /// One loaded script resource: the file name it was loaded from, a numeric ID, and its
        /// value, which stays null until the asynchronous load finishes.
        /// </summary>
        public class LuaResource
        {
            /// <summary>
            /// File name the resource was loaded from; it is the key in the by-name tables, and
            /// aliases resolve to it.
            /// </summary>
            public string Name;
            /// <summary>
            /// Numeric ID taken from the shared lastID counter, so IDs increase across every
            /// minigame instance.
            /// </summary>
            public int ID;
            /// <summary>
            /// Null while the asset or file is still loading; once loaded it holds a string,
            /// BinaryData, Texture, TileMap, Music or Sound, and the typed getters check for the
            /// expected kind.
            /// </summary>
            public object Value;
            /// <summary>
            /// Set for resources loaded as built-ins; PlayMusic reads it so that it sets LoopTo
            /// only on music that is not built in.
            /// </summary>
            public bool BuiltIn;
            /// <summary>
            /// Kind the resource was requested as; a later load of the same file with a different
            /// kind replaces the entry.
            /// </summary>
            public MiniGameResourceType Type;

            public LuaResource(string name, int id, object value, bool builtIn, MiniGameResourceType type)
            {
                Name = name;
                ID = id;
                Value = value;
                BuiltIn = builtIn;
                Type = type;
            }
        }

        /// <summary>
        /// Localizable line appended under the error message when an error screen is drawn; the
        /// bind macro is expanded by StringMacros.ProcessBinds.
        /// </summary>
        [Franca.Localization.Localizable(false, "Shown when there is an error in the minigame, after displaying the error message")]
        public static string ErrorExitText = "Press [[CANCEL]] to exit";

        /// <summary>
        /// Shared fallback tables used by the resource code whenever the matching instance table is
        /// null; their entries persist across minigame instances.
        /// </summary>
        private static Dictionary<int, LuaResource> static_resourcesById = new Dictionary<int, LuaResource>();
        private static Dictionary<string, LuaResource> static_resources = new Dictionary<string, LuaResource>();

        /// <summary>
        /// Pending loads shared across instances, keyed by file name; FinishLoadingLuaResources
        /// moves finished entries into the resource tables and removes them.
        /// </summary>
        private static Dictionary<string, IAsset> static_loadingAssets = new Dictionary<string, IAsset>();
        private static Dictionary<string, FileResult> static_loadingFiles = new Dictionary<string, FileResult>();

        /// <summary>
        /// Scratch list of keys to remove after enumerating a loading table, because entries cannot
        /// be removed while the dictionary is being enumerated; it is cleared after each use.
        /// </summary>
        private static List<string> deleteList = new List<string>();

        /// <summary>
        /// Created on first use; Stop checks the backing field instead so that stopping never
        /// creates a packer only to dispose it.
        /// </summary>
        private SpritePacker spritePacker => _spritePacker ??= new SpritePacker();
        /// <summary>
        /// Every script is loaded with this API set, which installs the PeltenoApi environment.
        /// </summary>
        private static readonly List<Inari.Api> apis = new List<Inari.Api>() { new Inari.Api(PeltenoApi.GetEnv, PeltenoApi.CreateEnv) };

        /// <summary>
        /// Invoked with the error message each time a script call returns an error.
        /// </summary>
        public static Action<LuaMiniGame, string> OnError;

        /// <summary>
        /// Either the loaded script or, when loading failed or no source was found, an empty
        /// placeholder made with a null source so that the Name, Lua and Dispose uses below still
        /// have an object.
        /// </summary>
        private InariScript script;
        /// <summary>
        /// Non-null once any script call or the load fails; Update then skips script calls, Render
        /// draws the error screen, and Cancel exits.
        /// </summary>
        private string error;
        private string scriptRoot;
        /// <summary>
        /// Last error already written to the console, so RenderError logs each distinct error once
        /// instead of every frame.
        /// </summary>
        private string writtenError;
        /// <summary>
        /// Maps the name a script passed to loadresource to the file it was loaded from; name
        /// lookups always resolve through this table first.
        /// </summary>
        private Dictionary<string, string> resourceAliases;
        /// <summary>
        /// Run-time maps made by CloneMap, keyed by IDs from nextMapID; IDs only increase, so a
        /// freed ID is never handed out again.
        /// </summary>
        private Dictionary<int, TileMap> maps;
        private int nextMapID;
        private Music music;
        private int musicVolume;
        /// <summary>
        /// Game time in seconds since the first initialized Update, recomputed each Update from
        /// startTime.
        /// </summary>
        private double time;
        private double startTime;
        /// <summary>
        /// Platform time of the first Update, zero until then; RealTime measures from it.
        /// </summary>
        private TimeSpan realStartTime;
        private Dictionary<int, MiniGameSprite> sprites;
        private int nextSpriteID;
        private Dictionary<int, SoftSurf> surfaces;
        private int nextSurfID;
        /// <summary>
        /// Set by the first Render just before it calls the script's init; until then Update does
        /// nothing and input handlers ignore presses.
        /// </summary>
        private bool initialized;

        private SpritePacker _spritePacker;

        /// <summary>
        /// Input flags set by the input overrides and consumed by the next Update, which calls the
        /// matching script callback once and clears the flag.
        /// </summary>
        private bool accept;
        private bool cancel;
        private bool menu3;
        /// <summary>
        /// Set when Set3DFOV changes the field of view, so Exit saves the device config once.
        /// </summary>
        private bool saveConfig;

        /// <summary>
        /// Per-instance resource tables; for user scripts the constructor replaces them with fresh
        /// dictionaries, alongside a separate ContentManager.
        /// </summary>
        private Dictionary<int, LuaResource> inst_resourcesById = new Dictionary<int, LuaResource>();
        private Dictionary<string, LuaResource> inst_resources = new Dictionary<string, LuaResource>();

        private Dictionary<string, IAsset> inst_loadingAssets = new Dictionary<string, IAsset>();
        private Dictionary<string, FileResult> inst_loadingFiles = new Dictionary<string, FileResult>();

        /// <summary>
        /// Shared counter for resource IDs; incremented per new resource, so IDs are unique across
        /// all instances while the process runs.
        /// </summary>
        private static int lastID;

        public Color DefaultColor { get; set; }
        public string ScriptRoot => scriptRoot;
        public double GameTime => time;
        /// <summary>
        /// Seconds since the first Update in platform time, independent of game time.
        /// </summary>
        public double RealTime => (Platform.Time - realStartTime).TotalSeconds;
        /// <summary>
        /// True only while Render runs, and reset in a finally block so an early return or
        /// exception cannot leave it set.
        /// </summary>
        public bool Rendering { get; private set; }
        public int Tickets { get; private set; }
        public int Score { get; private set; }
        public List<string> ItemsAwarded { get; private set; }
        public int CoinsAwarded { get; private set; }
        public int MusicVolume
        {
            get => musicVolume;
            set
            {
                // Treats the value as a percentage and clamps it to the 0 to 1 range before
                // storing the rounded percentage; for example 150 becomes 1.5, clamps to 1 and
                // stores 100, while 37 stores 37 and sets the volume to 0.37.
                double v = Calc.Clamp(value / 100.0, 0, 1);
                musicVolume = Calc.Round(v * 100);
                if (music is not null)
                    music.Volume = v;
            }
        }
        /// <summary>
        /// Returns the default state when no music has been played yet.
        /// </summary>
        public AudioState MusicState => music?.State ?? default(AudioState);

        public bool IsUserScript { get; private set; }
        public ContentManager Content { get; private set; }

        public List<string> AllowedAchievements { get; set; }

        /// <summary>
        /// Appends the callback wrappers to the source and loads it; a failed load or missing
        /// source leaves an error and a placeholder script, so the object is still usable and shows
        /// the error screen.
        /// </summary>
        public LuaMiniGame(string source, string name, string scriptRoot, bool isUserScript)
        {
            this.scriptRoot = scriptRoot;
            IsUserScript = isUserScript;
            resourceAliases = new Dictionary<string, string>();
            maps = new Dictionary<int, TileMap>();
            sprites = new Dictionary<int, MiniGameSprite>();
            surfaces = new Dictionary<int, SoftSurf>();
            musicVolume = 100;
            DefaultColor = Color.White;
            // User scripts get their own ContentManager and fresh resource tables, so their assets
            // load through and are released with this instance; Stop disposes that manager.
            if (IsUserScript)
            {
                Content = new ContentManager(Core.Content.GraphicsDevice, Core.Content.ContentRoot);
                inst_loadingAssets = new Dictionary<string, IAsset>();
                inst_loadingFiles = new Dictionary<string, FileResult>();
                inst_resources = new Dictionary<string, LuaResource>();
                inst_resourcesById = new Dictionary<int, LuaResource>();
            }

            if (source is not null)
            {
                // Each __name wrapper calls the script's own function only if the script defined
                // it, so a script may leave out any of init, update, render, accept, cancel,
                // menu3, navigate or loadresources. Navigate sets __navdir flags, and __navigate
                // turns index 1, 2, 3, 4 into navigate(1), navigate(2), navigate(4) and
                // navigate(8), clearing each flag after the call.
                source += "\r\nfunction __cancel()\r\n    if cancel then cancel() end\r\nend\r\nfunction __accept()\r\n    if accept then accept() end\r\nend\r\nfunction __menu3()\r\n    if menu3 then menu3() end\r\nend\r\n__navdir = { false, false, false, false }\r\nfunction __navigate()\r\n    if navigate then\r\n        if __navdir[1] then\r\n            navigate(1)\r\n            __navdir[1] = false\r\n        end\r\n        if __navdir[2] then\r\n            navigate(2)\r\n            __navdir[2] = false\r\n        end\r\n        if __navdir[3] then\r\n            navigate(4)\r\n            __navdir[3] = false\r\n        end\r\n        if __navdir[4] then\r\n            navigate(8)\r\n             __navdir[4] = false\r\n       end\r\n    end\r\nend\r\nfunction __update()\r\n    if update then update() end\r\nend\r\nfunction __render()\r\n    if render then render() end\r\nend\r\nfunction __init()\r\n    if init then init() end\r\nend\r\nfunction __loadresources()\r\n    if loadresources then loadresources() end\r\nend\r\nfunction __defaultrandomseed()\r\n    randomseed(tickcount())\r\nend\r\n";
                try
                {
                    // Loading can run top-level script code that calls API functions, so the
                    // context is set to this game for the duration of the load.
                    using var ctx = PeltenoApi.SetContext(this);
                    script = Inari.LoadScript(source, name, null, apis);
                }
                catch (Exception ex)
                {
                    // Only the message is kept; it becomes the text shown by RenderError.
                    error = ex.Message;
                    script = new InariScript(null, name, name);
                }
            }
            else
            {
                error = $"Could not locate 'script.lua' file for script '{name}'";
                script = new InariScript(null, name, name);
            }
        }

        /// <summary>
        /// Resolves a sprite name and returns a new sprite ID. It tries sprites added with
        /// DefineSprite first, then a SpriteType named exactly as given, then an AssetType named as
        /// given plus "Sprite". Any failure, including a null result, surfaces as the same "no such
        /// sprite" message.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int MakeSprite(string name)
        {
            MiniGameSprite result;
            SpriteType type;
            AssetType asset;
            if (spritePacker.TryGetSprite(name, out var packed))
                result = new MiniGameSprite(this, packed);
            else if ((int)(type = StringCache.FromStringCached(name, (SpriteType)(-1), true)) >= 0)
            {
                try
                {
                    result = MakeSprite(type);
                    if (result is null)
                        throw new Exception();
                }
                catch
                {
                    throw new Exception($"no such sprite '{name}' found in call to makesprite");
                }
            }
            else if ((int)(asset = StringCache.FromStringCached($"{name}Sprite", AssetType.None, true)) >= 0)
            {
                try
                {
                    result = MakeSprite(asset);
                    if (result is null)
                        throw new Exception();
                }
                catch
                {
                    throw new Exception($"no such sprite '{name}' found in call to makesprite");
                }
            }
            else
                throw new Exception($"no such sprite '{name}' found in call to makesprite");
            // IDs start at 0 and only increase; the returned value is the ID just assigned.
            sprites[nextSpriteID] = result;
            return nextSpriteID++;
        }

        /// <summary>
        /// Resolves a script-side resource name to its file name, throwing with guidance when the
        /// script never loaded it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetResourceAlias(string name)
        {
            if (!resourceAliases.TryGetValue(name, out var alias))
                throw new Exception($"resource '{name}' not found, load resources with 'loadresource' or 'loadbuiltin' first");
            return alias;
        }
        /// <summary>
        /// A ResourceIdentifier carries either a name or a numeric ID; a non-null name takes
        /// precedence over the ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)] private LuaResource GetResource(PeltenoApi.ResourceIdentifier id)
        {
            if (id.Name is not null)
                return GetResource(id.Name);
            else
                return GetResource(id.ID);
        }
        /// <summary>
        /// Looks the ID up in the instance table, or the shared one when the instance table is
        /// null. A resource whose value is still null is registered but has not finished loading,
        /// which is reported separately from an unknown ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)] private LuaResource GetResource(int id)
        {
            Dictionary<int, LuaResource> dict = inst_resourcesById ?? static_resourcesById;
            if (!dict.TryGetValue(id, out var resource))
                throw new Exception($"resource not found, load resources with 'loadresource' or 'loadbuiltin' first");
            if (resource.Value is null)
                throw new Exception($"resource '{resource.Name}' was not fully loaded, do not use resources outside of 'update' and 'render'");
            return resource;
        }
        /// <summary>
        /// Resolves the alias before the lookup, so the name must be the alias passed when loading,
        /// not the file name; otherwise the same two checks as the ID lookup apply.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)] private LuaResource GetResource(string name)
        {
            Dictionary<string, LuaResource> dict = inst_resources ?? static_resources;
            name = GetResourceAlias(name);
            if (!dict.TryGetValue(name, out var resource))
                throw new Exception($"resource '{name}' not found, load resources with 'loadresource' or 'loadbuiltin' first");
            if (resource.Value is null)
                throw new Exception($"resource '{resource.Name}' was not fully loaded, do not use resources outside of 'update' and 'render'");
            return resource;
        }
        /// <summary>
        /// The typed getters below share one pattern: fetch the resource by name or ID, then throw
        /// with the resource name if its value is not of the requested kind.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetLuaText(PeltenoApi.ResourceIdentifier id)
        {
            if (id.Name is not null)
                return GetLuaText(id.Name);
            else
                return GetLuaText(id.ID);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetLuaText(int id)
        {
            var resource = GetResource(id);
            if (resource.Value is not string text)
                throw new Exception($"resource '{resource.Name}' was not text");
            return text;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetLuaText(string name)
        {
            var resource = GetResource(name);
            if (resource.Value is not string text)
                throw new Exception($"resource '{resource.Name}' was not text");
            return text;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public BinaryData GetLuaBinary(PeltenoApi.ResourceIdentifier id)
        {
            if (id.Name is not null)
                return GetLuaBinary(id.Name);
            else
                return GetLuaBinary(id.ID);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public BinaryData GetLuaBinary(int id)
        {
            var resource = GetResource(id);
            if (resource.Value is not BinaryData binary)
                throw new Exception($"resource '{resource.Name}' was not binary data");
            return binary;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public BinaryData GetLuaBinary(string name)
        {
            var resource = GetResource(name);
            if (resource.Value is not BinaryData binary)
                throw new Exception($"resource '{resource.Name}' was not binary data");
            return binary;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Texture GetLuaImage(PeltenoApi.ResourceIdentifier id)
        {
            if (id.Name is not null)
                return GetLuaImage(id.Name);
            else
                return GetLuaImage(id.ID);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Texture GetLuaImage(int id)
        {
            var resource = GetResource(id);
            if (resource.Value is not Texture img)
                throw new Exception($"resource '{resource.Name}' was not an image");
            return img;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Texture GetLuaImage(string name)
        {
            var resource = GetResource(name);
            if (resource.Value is not Texture img)
                throw new Exception($"resource '{resource.Name}' was not an image");
            return img;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TileMap GetLuaTileMap(PeltenoApi.ResourceIdentifier id)
        {
            if (id.Name is not null)
                return GetLuaTileMap(id.Name);
            else
                return GetLuaTileMap(id.ID);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TileMap GetLuaTileMap(int id)
        {
            var resource = GetResource(id);
            if (resource.Value is not TileMap map)
                throw new Exception($"resource '{resource.Name}' was not a tilemap");
            return map;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TileMap GetLuaTileMap(string name)
        {
            var resource = GetResource(name);
            if (resource.Value is not TileMap map)
                throw new Exception($"resource '{resource.Name}' was not a tilemap");
            return map;
        }
        /// <summary>
        /// Also reports whether the music was loaded as a built-in, which PlayMusic uses to decide
        /// whether to set a loop point.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Music GetLuaMusic(PeltenoApi.ResourceIdentifier id, out bool isBuiltIn)
        {
            if (id.Name is not null)
                return GetLuaMusic(id.Name, out isBuiltIn);
            else
                return GetLuaMusic(id.ID, out isBuiltIn);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Music GetLuaMusic(int id, out bool isBuiltIn)
        {
            var resource = GetResource(id);
            if (resource.Value is not Music music)
                throw new Exception($"resource '{resource.Name}' was not music");
            isBuiltIn = resource.BuiltIn;
            return music;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Music GetLuaMusic(string name, out bool isBuiltIn)
        {
            var resource = GetResource(name);
            if (resource.Value is not Music music)
                throw new Exception($"resource '{resource.Name}' was not music");
            isBuiltIn = resource.BuiltIn;
            return music;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Sound GetLuaSound(PeltenoApi.ResourceIdentifier id)
        {
            if (id.Name is not null)
                return GetLuaSound(id.Name);
            else
                return GetLuaSound(id.ID);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Sound GetLuaSound(int id)
        {
            var resource = GetResource(id);
            if (resource.Value is not Sound sound)
                throw new Exception($"resource '{resource.Name}' was not a sound");
            return sound;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Sound GetLuaSound(string name)
        {
            var resource = GetResource(name);
            if (resource.Value is not Sound sound)
                throw new Exception($"resource '{resource.Name}' was not a sound");
            return sound;
        }
        /// <summary>
        /// Copies a loaded tilemap into the run-time map table so that SetTile and layer changes
        /// affect the copy and not the shared resource; returns the new map ID.
        /// </summary>
        public int CloneMap(PeltenoApi.ResourceIdentifier id)
        {
            if (id.Name is not null)
                return CloneMap(id.Name);
            else
                return CloneMap(id.ID);
        }
        public int CloneMap(int id)
        {
            var resource = GetResource(id);
            if (resource.Value is not TileMap map)
                throw new Exception($"resource '{resource.Name}' was not a tilemap");
            return CloneMap(map);
        }
        public int CloneMap(string name)
        {
            var resource = GetResource(name);
            if (resource.Value is not TileMap map)
                throw new Exception($"resource '{resource.Name}' was not a tilemap");
            return CloneMap(map);
        }
        /// <summary>
        /// Copies a map that is already in the run-time table, which lets a script branch an edited
        /// map.
        /// </summary>
        public int CloneMapFromID(int cloneID)
        {
            if (!maps.TryGetValue(cloneID, out var map))
                throw new Exception($"argument was not a tilemap");
            return CloneMap(map);
        }
        /// <summary>
        /// Each clone takes the next map ID; for example, the first clone gets 0 and the second
        /// gets 1.
        /// </summary>
        private int CloneMap(TileMap map)
        {
            maps[nextMapID] = map.Clone();
            return nextMapID++;
        }
        /// <summary>
        /// Removing an unknown ID does nothing, so freeing twice or freeing a bad ID does not
        /// throw.
        /// </summary>
        public void FreeMap(int mapID)
        {
            maps.Remove(mapID);
        }
        public void FreeSprite(int spriteID)
        {
            sprites.Remove(spriteID);
        }
        public void FreeSurface(int surfID)
        {
            surfaces.Remove(surfID);
        }
        /// <summary>
        /// Only identifiers in AllowedAchievements are unlocked; when the list is null every
        /// request is ignored.
        /// </summary>
        public void AwardAchievement(string ident)
        {
            if (AllowedAchievements is null || !AllowedAchievements.Contains(ident))
                return;
            Core.Achievements.Unlock(ident);
        }

        /// <summary>
        /// Records the result and reads the script's CoinsAwarded and ItemsAwarded globals before
        /// leaving. Each GetGlobal pushes a value on the Lua stack, and every push is popped
        /// whether or not the type matched, so the stack is left balanced.
        /// </summary>
        public void Exit(int tickets, int score, Lua lua)
        {
            Tickets = tickets;
            Score = score;

            int coins = 0;
            List<string> items = null;

            using (var ctx = PeltenoApi.SetContext(this))
            {
                if (script.GetGlobal("CoinsAwarded") is LuaType.Number)
                {
                    // A fractional coin count is floored, for example 2.9 becomes 2.
                    coins = Calc.Floor(lua.ToNumber(-1));
                }
                lua.Pop(1);
                // Walks the array part from 1 to its length and keeps only string entries; items
                // stays null when there are none.
                if (script.GetGlobal("ItemsAwarded") is LuaType.Table)
                {
                    long size = lua.Length(-1);
                    for (int i = 1; i <= size; i++)
                    {
                        if (lua.GetInteger(-1, i) is LuaType.String)
                        {
                            items ??= new List<string>();
                            items.Add(lua.ToString(-1));
                        }
                        lua.Pop(1);
                    }
                }
                lua.Pop(1);
            }

            CoinsAwarded = coins;
            ItemsAwarded = items;

            // Saves the device config only when the script changed the field of view during play.
            if (saveConfig)
                DeviceConfig.Save();
            Exit();
        }

        /// <summary>
        /// Releases the sprite packer if it was created, the script, the music, and the
        /// per-instance content of user scripts.
        /// </summary>
        public override void Stop()
        {
            if (_spritePacker != null)
            {
                _spritePacker.Dispose();
            }
            if (script != null)
            {
                script.Dispose();
            }
            StopMusic();
            if (Content != null)
            {
                Content.Dispose();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)] public double Get3DFOV() => Core.HorizontalFOV;
        /// <summary>
        /// Clamps the requested field of view to the host's range and flags the config for saving
        /// when the requested value differs from the previous one.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Set3DFOV(double value)
        {
            var last = Core.HorizontalFOV;
            Core.HorizontalFOV = Calc.Clamp(value, Core.HorizontalFOVMin, Core.HorizontalFOVMax);
            if (value != last)
                saveConfig = true;
        }

        /// <summary>
        /// Fully transparent default colour skips the draw before the resource is even looked up.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawImage(PeltenoApi.ResourceIdentifier id, int x, int y, double rot, double originOffsetX, double originOffsetY)
        {
            if (DefaultColor.A is 0)
                return;
            var img = GetLuaImage(id);
            DrawImage(img, x, y, rot, originOffsetX, originOffsetY, DefaultColor);
        }
        /// <summary>
        /// A missing width or height defaults to the rest of the image from the source corner; for
        /// example, with a 64-pixel-wide image and srcx 16, w becomes 48. A zero size or a
        /// transparent default colour draws nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawSource(PeltenoApi.ResourceIdentifier id, int srcx, int srcy, int? w, int? h, int x, int y, double rot, double originOffsetX, double originOffsetY)
        {
            var img = GetLuaImage(id);
            w ??= img.Width - srcx;
            h ??= img.Height - srcy;
            if (w is 0 || h is 0)
                return;
            if (DefaultColor.A is 0)
                return;
            DrawSource(img, new Rectangle(srcx, srcy, w.Value, h.Value), x, y, rot, originOffsetX, originOffsetY, DefaultColor);
        }
        /// <summary>
        /// Source width and height default to the rest of the image, and destination size defaults
        /// to the source size, so leaving w and h out draws unscaled. The colour argument overrides
        /// DefaultColor, but the early return still tests DefaultColor's alpha. Depth is clamped to
        /// 0 to 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawScaled(PeltenoApi.ResourceIdentifier id, double srcx, double srcy, double? srcw, double? srch, double x, double y, double? w, double? h, double rot, double originOffsetX, double originOffsetY, PeltenoApi.ColorArg color, double depth)
        {
            var img = GetLuaImage(id);
            srcw ??= img.Width - srcx;
            srch ??= img.Height - srcy;
            w ??= srcw.Value;
            h ??= srch.Value;
            if (w is 0.0 || h is 0.0)
                return;
            if (DefaultColor.A is 0)
                return;
            var c = color.HasColor ? color.Color : DefaultColor;
            float d = (float)Calc.Clamp(depth, 0, 1);
            DrawScaled(img, new RectangleF(srcx, srcy, srcw.Value, srch.Value), new RectangleF(x, y, w.Value, h.Value), rot, originOffsetX, originOffsetY, c, d);
        }
        /// <summary>
        /// The transparency check uses the chosen colour, argument or default, so a visible colour
        /// argument draws even when DefaultColor is transparent.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawTile(PeltenoApi.ResourceIdentifier id, int tile, int x, int y, PeltenoApi.ColorArg color, double depth)
        {
            var col = color.HasColor ? color.Color : DefaultColor;
            if (col.A is 0)
                return;
            float d = (float)Calc.Clamp(depth, 0, 1);
            var img = GetLuaImage(id);
            base.DrawTile(img, tile, x, y, col, d);
        }
        /// <summary>
        /// Surface overloads draw a SoftSurf by its ID through the texture it returns; unlike the
        /// resource overloads, an unknown surface ID draws nothing instead of throwing.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawImage(int surfID, int x, int y, double rot, double originOffsetX, double originOffsetY)
        {
            if (DefaultColor.A is 0)
                return;
            if (!surfaces.TryGetValue(surfID, out var surf))
                return;
            var img = surf.GetTexture(this);
            DrawImage(img, x, y, rot, originOffsetX, originOffsetY, DefaultColor);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawSource(int surfID, int srcx, int srcy, int? w, int? h, int x, int y, double rot, double originOffsetX, double originOffsetY)
        {
            if (!surfaces.TryGetValue(surfID, out var surf))
                return;
            var img = surf.GetTexture(this);
            w ??= img.Width - srcx;
            h ??= img.Height - srcy;
            if (w is 0 || h is 0)
                return;
            if (DefaultColor.A is 0)
                return;
            DrawSource(img, new Rectangle(srcx, srcy, w.Value, h.Value), x, y, rot, originOffsetX, originOffsetY, DefaultColor);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawScaled(int surfID, double srcx, double srcy, double? srcw, double? srch, double x, double y, double? w, double? h, double rot, double originOffsetX, double originOffsetY, PeltenoApi.ColorArg color, double depth)
        {
            if (!surfaces.TryGetValue(surfID, out var surf))
                return;
            var img = surf.GetTexture(this);
            srcw ??= img.Width - srcx;
            srch ??= img.Height - srcy;
            w ??= srcw.Value;
            h ??= srch.Value;
            if (w is 0.0 || h is 0.0)
                return;
            if (DefaultColor.A is 0)
                return;
            var c = color.HasColor ? color.Color : DefaultColor;
            float d = (float)Calc.Clamp(depth, 0, 1);
            DrawScaled(img, new RectangleF(srcx, srcy, srcw.Value, srch.Value), new RectangleF(x, y, w.Value, h.Value), rot, originOffsetX, originOffsetY, c, d);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawTile(int surfID, int tile, int x, int y, PeltenoApi.ColorArg color, double depth)
        {
            var col = color.HasColor ? color.Color : DefaultColor;
            if (col.A is 0)
                return;
            float d = (float)Calc.Clamp(depth, 0, 1);
            if (!surfaces.TryGetValue(surfID, out var surf))
                return;
            var img = surf.GetTexture(this);
            base.DrawTile(img, tile, x, y, col, d);
        }
        /// <summary>
        /// Zero width or height, or a fully transparent chosen colour, draws nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawRect(int x, int y, int w, int h, PeltenoApi.ColorArg color, double depth)
        {
            var col = color.HasColor ? color.Color : DefaultColor;
            if (w is 0 || h is 0)
                return;
            if (col.A is 0)
                return;
            float d = (float)Calc.Clamp(depth, 0, 1);
            DrawRect(new Rectangle(x, y, w, h), col, d);
        }

        /// <summary>
        /// Writes the position, rotation, depth, origin offset and scale into the sprite each call
        /// and then draws it, so the last call's values remain on the sprite. An unknown ID throws,
        /// unlike most sprite calls here.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawSprite(int spriteID, int x, int y, double rot, double originOffsetX, double originOffsetY, double scaleX, double scaleY, double depth)
        {
            if (!sprites.TryGetValue(spriteID, out var sprite))
                throw new Exception($"sprite with internal id '{spriteID}' was not a valid sprite");
            float d = (float)Calc.Clamp(depth, 0, 1);
            sprite.Position = new(x, y);
            sprite.Rotation = rot;
            sprite.Depth = d;
            sprite.OriginOffset = new(originOffsetX, originOffsetY);
            sprite.Scale = new SizeF(scaleX, scaleY);
            sprite.Draw();
        }
        /// <summary>
        /// Bit 1 sets Mirror, bit 2 Flipped and bit 4 Carrying; for example, flags 5 sets Mirror
        /// and Carrying and clears Flipped. An unknown ID is ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetSpriteFlags(int spriteID, int flags)
        {
            if (!sprites.TryGetValue(spriteID, out var sprite))
                return;
            sprite.Mirror = (flags & 0b001) == 0b001;
            sprite.Flipped = (flags & 0b010) == 0b010;
            sprite.Carrying = (flags & 0b100) == 0b100;
        }
        /// <summary>
        /// Packs the same three bits that SetSpriteFlags reads, returning 0 for an unknown ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetSpriteFlags(int spriteID)
        {
            if (!sprites.TryGetValue(spriteID, out var sprite))
                return 0;
            return
                (sprite.Mirror ? 0b001 : 0) |
                (sprite.Flipped ? 0b010 : 0) |
                (sprite.Carrying ? 0b100 : 0)
            ;
        }
        /// <summary>
        /// A negative index restores the default palette; returns the index now in use, or 0 for an
        /// unknown ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int SpritePal(int spriteID, int palIndex)
        {
            if (!sprites.TryGetValue(spriteID, out var sprite))
                return 0;
            if (palIndex >= 0)
                sprite.Pal = new Palette(palIndex);
            else
                sprite.Pal = Palette.DefaultPalette;
            return sprite.Pal.Index;
        }
        /// <summary>
        /// Builds a new sprite from the name and copies its internal sprite into the existing one,
        /// keeping the existing ID. The new sprite keeps its own ID in the table too. Any failure,
        /// including an unknown name, is swallowed, leaving the sprite unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SwapSprite(int spriteID, string name)
        {
            if (!sprites.TryGetValue(spriteID, out var sprite))
                return;
            try
            {
                int newid = MakeSprite(name);
                if (!sprites.TryGetValue(newid, out var newsprite))
                    return;
                sprite.CopyInternalSprite(newsprite);
            }
            catch { }
        }
        /// <summary>
        /// A negative animation value keeps the current animation; reset restarts it before
        /// advancing. Returns whether the animation has looped, or false for an unknown ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool AnimateSprite(int spriteID, double frames, AnimType anim, bool reset)
        {
            if (!sprites.TryGetValue(spriteID, out var sprite))
                return false;
            if ((int)anim > -1)
                sprite.Animation = anim;
            if (reset)
                sprite.ResetAnimation();
            sprite.Animate(frames);
            return sprite.HasAnimLooped;
        }
        /// <summary>
        /// Registers a sprite under a name in the packer, making it the first choice for later
        /// MakeSprite calls with that name.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DefineSprite(BinaryData binary, string name, JVal json)
        {
            if (binary is null)
                throw new ArgumentNullException("binary argument to definesprite cannot be nil");
            if (name is null)
                throw new ArgumentNullException("name argument to definesprite cannot be nil");
            spritePacker.Add(binary, name, json);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawTileMap(PeltenoApi.ResourceIdentifier id, int x, int y)
        {
            var map = GetLuaTileMap(id);
            map.Draw(this, x, y);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawTileMap(int mapID, int x, int y)
        {
            if (!maps.TryGetValue(mapID, out var map))
                throw new Exception($"map with internal id '{mapID}' was not a valid tilemap");
            map.Draw(this, x, y);
        }
        /// <summary>
        /// Tile edits on a loaded resource change the shared resource itself; the map-ID overloads
        /// act on a clone from CloneMap.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void GetTile(PeltenoApi.ResourceIdentifier id, int x, int y, string layer, out string tileset, out int tile)
        {
            var map = GetLuaTileMap(id);
            map.GetTile(x, y, layer, out tileset, out tile);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void GetTile(int mapID, int x, int y, string layer, out string tileset, out int tile)
        {
            if (!maps.TryGetValue(mapID, out var map))
                throw new Exception($"map with internal id '{mapID}' was not a valid tilemap");
            map.GetTile(x, y, layer, out tileset, out tile);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetTile(PeltenoApi.ResourceIdentifier id, int x, int y, string layer, string tileset, int tile)
        {
            var map = GetLuaTileMap(id);
            map.SetTile(x, y, layer, tileset, tile);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetTile(int mapID, int x, int y, string layer, string tileset, int tile)
        {
            if (!maps.TryGetValue(mapID, out var map))
                throw new Exception($"map with internal id '{mapID}' was not a valid tilemap");
            map.SetTile(x, y, layer, tileset, tile);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ClearTile(PeltenoApi.ResourceIdentifier id, int x, int y, string layer)
        {
            var map = GetLuaTileMap(id);
            map.RemoveTile(x, y, layer);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ClearTile(int mapID, int x, int y, string layer)
        {
            if (!maps.TryGetValue(mapID, out var map))
                throw new Exception($"map with internal id '{mapID}' was not a valid tilemap");
            map.RemoveTile(x, y, layer);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ShowLayer(PeltenoApi.ResourceIdentifier id, string layer)
        {
            var map = GetLuaTileMap(id);
            map.ShowLayer(layer);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ShowLayer(int mapID, string layer)
        {
            if (!maps.TryGetValue(mapID, out var map))
                throw new Exception($"map with internal id '{mapID}' was not a valid tilemap");
            map.ShowLayer(layer);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void HideLayer(PeltenoApi.ResourceIdentifier id, string layer)
        {
            var map = GetLuaTileMap(id);
            map.HideLayer(layer);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void HideLayer(int mapID, string layer)
        {
            if (!maps.TryGetValue(mapID, out var map))
                throw new Exception($"map with internal id '{mapID}' was not a valid tilemap");
            map.HideLayer(layer);
        }
        /// <summary>
        /// Returns the width of an image or tilemap resource, and 0 for any other kind of resource.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetWidth(PeltenoApi.ResourceIdentifier id)
        {
            var res = GetResource(id);
            if (res.Value is Texture tex)
                return tex.Width;
            else if (res.Value is TileMap map)
                return map.Width;
            return 0;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetMapWidth(int mapID)
        {
            if (!maps.TryGetValue(mapID, out var map))
                return 0;
            return map.Width;
        }
        /// <summary>
        /// Reports the sprite's tile width from its size, and 0 for an unknown ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetSpriteWidth(int spriteID)
        {
            if (!sprites.TryGetValue(spriteID, out var sprite))
                return 0;
            return sprite.GetSize().TileWidth;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetSurfaceWidth(int surfID)
        {
            if (!surfaces.TryGetValue(surfID, out var surface))
                return 0;
            return surface.Width;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetHeight(PeltenoApi.ResourceIdentifier id)
        {
            var res = GetResource(id);
            if (res.Value is Texture tex)
                return tex.Height;
            else if (res.Value is TileMap map)
                return map.Height;
            return 0;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetMapHeight(int mapID)
        {
            if (!maps.TryGetValue(mapID, out var map))
                return 0;
            return map.Height;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetSpriteHeight(int spriteID)
        {
            if (!sprites.TryGetValue(spriteID, out var sprite))
                return 0;
            return sprite.GetSize().TileHeight;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetSurfaceHeight(int surfID)
        {
            if (!surfaces.TryGetValue(surfID, out var surface))
                return 0;
            return surface.Height;
        }
        /// <summary>
        /// Creates a SoftSurf and returns its ID; surface IDs start at 0 and only increase.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int CreateSurface(int width, int height, int clearColor)
        {
            var surface = new SoftSurf(width, height, clearColor);
            surfaces[nextSurfID] = surface;
            return nextSurfID++;
        }
        /// <summary>
        /// Passes the Lua state and argument index to the surface; returns 0 for an unknown ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int LockSurface(int surfID, nint state, int argIndex)
        {
            if (!surfaces.TryGetValue(surfID, out var surf))
                return 0;
            return surf.Lock(state, argIndex);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int UnlockSurface(int surfID, nint state, int argIndex)
        {
            if (!surfaces.TryGetValue(surfID, out var surf))
                return 0;
            return surf.Unlock(state, argIndex);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ClearSurface(int surfID, int color)
        {
            if (!surfaces.TryGetValue(surfID, out var surf))
                return;
            surf.Clear(color);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetPixel(int surfID, int x, int y)
        {
            if (!surfaces.TryGetValue(surfID, out var surf))
                return 0;
            return surf.GetPixel(x, y);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetPixel(int surfID, int x, int y, int color)
        {
            if (!surfaces.TryGetValue(surfID, out var surf))
                return;
            surf.SetPixel(x, y, color);
        }
        /// <summary>
        /// True resumes, false pauses; does nothing before any music has played.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PauseMusic(bool unpause)
        {
            if (music is not null)
            {
                if (unpause)
                    music.Resume();
                else
                    music.Pause();
            }
        }
        /// <summary>
        /// Replaces the current music with the resource. Setting MusicVolume clamps the volume to 0
        /// to 100, and a negative loop point disables looping. The volume is applied again after
        /// Audio.PlayMusic, so the playing track ends at the clamped value.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PlayMusic(PeltenoApi.ResourceIdentifier id, double loopPoint, int volume)
        {
            music = GetLuaMusic(id, out bool isBuiltin);
            MusicVolume = volume;
            double vol = MusicVolume / 100.0;
            bool loops = loopPoint >= 0;
            if (!isBuiltin && loops)
                music.LoopTo = TimeSpan.FromSeconds(loopPoint);
            Audio.PlayMusic(music, loops, MusicTag.Minigame);
            music.Volume = vol;
        }
        /// <summary>
        /// Volume is a percentage passed on as a fraction without clamping, for example 50 becomes
        /// 0.5.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PlaySound(PeltenoApi.ResourceIdentifier id, int volume, double pitch, double pan)
        {
            var sound = GetLuaSound(id);
            double vol = volume / 100.0;
            Audio.PlaySound(sound, vol, pitch, false, pan);
        }
        public void StopMusic()
        {
            if (music is not null)
                music.Stop();
        }

        /// <summary>
        /// Packs the held controls into bits: Left 1, Right 2, Up 4, Down 8, Main 16, Alt 32,
        /// Special 64, Back 128, Start 256. For example, holding Left and Main returns 17.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int Input()
        {
            int buttons = 0;
            if (Input(Controls.Left))
                buttons |= 0b000000001;
            if (Input(Controls.Right))
                buttons |= 0b000000010;
            if (Input(Controls.Up))
                buttons |= 0b000000100;
            if (Input(Controls.Down))
                buttons |= 0b000001000;
            if (Input(Controls.Main))
                buttons |= 0b000010000;
            if (Input(Controls.Alt))
                buttons |= 0b000100000;
            if (Input(Controls.Special))
                buttons |= 0b001000000;
            if (Input(Controls.Back))
                buttons |= 0b010000000;
            if (Input(Controls.Start))
                buttons |= 0b100000000;
            return buttons;
        }
        /// <summary>
        /// Same bit layout as Input, built from the previous input state, so a script can compare
        /// the two values to detect presses and releases.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int LastInput()
        {
            int buttons = 0;
            if (LastInput(Controls.Left))
                buttons |= 0b000000001;
            if (LastInput(Controls.Right))
                buttons |= 0b000000010;
            if (LastInput(Controls.Up))
                buttons |= 0b000000100;
            if (LastInput(Controls.Down))
                buttons |= 0b000001000;
            if (LastInput(Controls.Main))
                buttons |= 0b000010000;
            if (LastInput(Controls.Alt))
                buttons |= 0b000100000;
            if (LastInput(Controls.Special))
                buttons |= 0b001000000;
            if (LastInput(Controls.Back))
                buttons |= 0b010000000;
            if (LastInput(Controls.Start))
                buttons |= 0b100000000;
            return buttons;
        }

        /// <summary>
        /// Returns 0 when no game or overworld is active.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetWorldIndex()
        {
            if (Core.GameState is not null && Core.GameState.CurrentOverworld is not null)
                return Core.GameState.CurrentOverworld.WorldIndex;
            return 0;
        }
        /// <summary>
        /// Without an active overworld this falls back to the platform tick count, so the value
        /// changes from call to call.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetSaveHash()
        {
            if (Core.GameState is not null && Core.GameState.CurrentOverworld is not null)
                return Core.GameState.GameFileHash;
            return (int)Platform.Time.Ticks;
        }
        /// <summary>
        /// Falls back to a fixed name when there is no game state.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetActiveCharName()
        {
            if (Core.GameState is not null)
                return Core.GameState.ActivePlayer.ToString();
            return "Yuzu";
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetLocalizableText(string ident)
        {
            return MiniGameText.GetStringFromIdentifier(ident);
        }

        /// <summary>
        /// Draws the menu cursor two pixels left of the given x.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawCursor(int x, int y, bool flashing)
        {
            Menu.DrawCursor(GetBatch(SpriteBatchState.ActiveStandard), new(x - 2, y), false, flashing);
        }

        /// <summary>
        /// Must run before play: seeds the random generator from the tick count, then runs the
        /// script's loadresources. A failure in the first step stops the second, and each failure
        /// is stored and reported through OnError.
        /// </summary>
        public void LoadResources()
        {
            if (error is not null)
                return;
            Console.WriteLine($"Setting random seed for minigame '{script.Name}'");
            using (var ctx = PeltenoApi.SetContext(this))
                error = script.Call("__defaultrandomseed");
            if (error is not null)
            {
                OnError?.Invoke(this, error);
                return;
            }
            Console.WriteLine($"Loading resources for minigame '{script.Name}'");
            using (var ctx = PeltenoApi.SetContext(this))
                error = script.Call("__loadresources");
            if (error is not null)
                OnError?.Invoke(this, error);
        }

        /// <summary>
        /// Presses are queued as flags for the next Update and ignored until init has run or after
        /// an error.
        /// </summary>
        public override void Accept()
        {
            if (!initialized || error is not null)
                return;
            accept = true;
        }
        /// <summary>
        /// After an error, Cancel exits the minigame; this is how a player leaves the error screen.
        /// </summary>
        public override void Cancel()
        {
            if (error is not null)
            {
                Exit();
                return;
            }
            if (!initialized || error is not null)
                return;
            cancel = true;
        }
        public override void Menu3()
        {
            if (!initialized || error is not null)
                return;
            menu3 = true;
        }
        /// <summary>
        /// Maps the direction to the 1-based __navdir slot and sets it true; the next __navigate
        /// call turns the slot into a navigate bit. For example, Up sets slot 3, which becomes
        /// navigate(4).
        /// </summary>
        public override void Navigate(InputDirection dir)
        {
            if (!initialized || error is not null)
                return;
            int d = dir switch
            {
                InputDirection.Left => 1,
                InputDirection.Right => 2,
                InputDirection.Up => 3,
                InputDirection.Down => 4,
                _ => 0
            };
            if (d is 0)
                return;
            // GetGlobal pushes __navdir; SetTable(-3) writes the key and value pushed after it
            // into that table, and the final Pop removes the table so the Lua stack is balanced on
            // both paths.
            var type = script.GetGlobal("__navdir");
            if (type != LuaType.Table)
            {
                script.Lua.Pop(1);
                return;
            }
            script.Lua.PushInteger(d);
            script.Lua.PushBoolean(true);
            script.Lua.SetTable(-3);
            script.Lua.Pop(1);
        }
        /// <summary>
        /// Runs one frame: it waits for resource loads, then for init, updates game time, then
        /// delivers navigate, accept, cancel and menu3 before calling update. Each error stops the
        /// rest of the frame.
        /// </summary>
        public override void Update()
        {
            if (realStartTime == TimeSpan.Zero)
                realStartTime = Platform.Time;
            // Finished loads are moved in first; the frame ends only if anything is still pending.
            if (IsLoadingResources(this))
            {
                FinishLoadingLuaResources(this);
                if (IsLoadingResources(this))
                    return;
            }

            if (!initialized)
                return;
            // Game time starts from the first Update after init, so time reads 0 on that frame.
            if (startTime == 0.0)
                startTime = Time.Game.TotalSeconds;
            time = Time.Game.TotalSeconds - startTime;
            if (error is not null)
                return;
            using (var ctx = PeltenoApi.SetContext(this))
                error = script.Call("__navigate");
            if (error is not null)
                OnError?.Invoke(this, error);
            if (error is not null)
                return;
            if (accept)
            {
                using (var ctx = PeltenoApi.SetContext(this))
                    error = script.Call("__accept");
                accept = false;
            }
            if (error is not null)
                OnError?.Invoke(this, error);
            if (error is not null)
                return;
            if (cancel)
            {
                using (var ctx = PeltenoApi.SetContext(this))
                    error = script.Call("__cancel");
                cancel = false;
            }
            if (error is not null)
                OnError?.Invoke(this, error);
            if (error is not null)
                return;
            if (menu3)
            {
                using (var ctx = PeltenoApi.SetContext(this))
                    error = script.Call("__menu3");
                menu3 = false;
            }
            if (error is not null)
                OnError?.Invoke(this, error);
            if (error is not null)
                return;
            using (var ctx = PeltenoApi.SetContext(this))
                error = script.Call("__update");
            if (error is not null)
                OnError?.Invoke(this, error);
            // Holding Start and Back together leaves a user script at the end of the frame.
            bool exit = IsUserScript && Input(Controls.Start) && Input(Controls.Back);
            if (exit)
                Exit();
        }
        /// <summary>
        /// Draws the error and exit hint centred in the screen, deflated by 32 pixels, and writes
        /// the traceback, or the bare error when there is none, to the console once per distinct
        /// error.
        /// </summary>
        private void RenderError()
        {
            Rectangle textBox = new Rectangle(0, 0, Core.ScreenWidth, Core.ScreenHeight).Deflate(32);
            string traceback = Inari.GetLastTraceback(script.Lua);
            string text;
            if (traceback.IsNullOrEmpty())
            {
                text = StringMacros.ProcessBinds($"{error}\n\n{ErrorExitText}");
                traceback = error;
            }
            else
                text = StringMacros.ProcessBinds($"{error}\n\nA stack trace has been written to 'kt-run.log'\n{ErrorExitText}");
            if (writtenError != error)
            {
                writtenError = error;
                Console.WriteLine($"Lua minigame error in script '{script.Name}':");
                try
                {
                    // Scans backward from the end: once a non-whitespace character has been seen,
                    // the next newline stops the scan, so the final non-empty line and trailing
                    // whitespace are cut. For example, "a\nb\n" becomes "a". For CRLF the index
                    // steps back onto the carriage return so it is cut too. A single-line
                    // traceback is left unchanged.
                    bool foundLetter = false;
                    int i = traceback.Length - 1;
                    for (; i >= 0; i--)
                    {
                        char c = traceback[i];
                        if (c is '\n')
                        {
                            if (i > 0 && traceback[i - 1] is '\r')
                                i--;
                            if (foundLetter)
                                break;
                        }
                        if (!c.IsWhiteSpace())
                            foundLetter = true;
                    }
                    if (i > 0)
                        traceback = traceback.Substring(0, i);
                }
                catch { }
                Console.WriteLine(traceback);
            }
            DrawText(Core.Colors.TextColor, Core.Colors.TextStroke, textBox.Left, textBox.Top, textBox.Width, textBox.Height, TextAlign.Center, true, text);
        }

        /// <summary>
        /// Draws nothing while resources load, and draws the error screen once an error is set. The
        /// first normal Render marks the game initialized and calls init before the first render,
        /// so init always runs before any update.
        /// </summary>
        public override void Render()
        {
            Rendering = true;
            try
            {
                if (IsLoadingResources(this))
                    return;
                if (error is not null)
                {
                    RenderError();
                    return;
                }
                Clear(Color.Black, true);

                if (!initialized)
                {
                    // Set before the call, so a failing init is not retried; the stored error
                    // takes over later frames.
                    initialized = true;
                    using (var ctx = PeltenoApi.SetContext(this))
                        error = script.Call("__init");
                    if (error is not null)
                    {
                        OnError?.Invoke(this, error);
                        RenderError();
                        return;
                    }
                }

                using (var ctx = PeltenoApi.SetContext(this))
                    error = script.Call("__render");
                if (error is not null)
                {
                    OnError?.Invoke(this, error);
                    RenderError();
                }
            }
            finally
            {
                Rendering = false;
            }
        }

        /// <summary>
        /// Registers a file under an alias and starts loading it, returning its resource ID. A file
        /// already registered with the same type returns its existing ID without reloading; a type
        /// mismatch drops the old by-name entry and loads it again.
        /// </summary>
        public static int LoadLuaResource(LuaMiniGame game, MiniGameResourceType type, string file, string alias, bool isBuiltin)
        {
            game.resourceAliases[alias] = file;
            var resourcesById = game.inst_resourcesById ?? static_resourcesById;
            var resourcesByName = game.inst_resources ?? static_resources;
            var loadingAssets = game.inst_loadingAssets ?? static_loadingAssets;
            var loadingFiles = game.inst_loadingFiles ?? static_loadingFiles;
            if (resourcesByName.ContainsKey(file))
            {
                if (resourcesByName[file].Type != type)
                {
                    Console.WriteLine(FormattableString.Invariant($"Yeeting lua minigame file '{file}' into the void due to type mismatch (was '{resourcesByName[file].Type}' expected '{type}')"));
                    resourcesByName.Remove(file);
                }
                else
                {
                    return resourcesByName[file].ID;
                }
            }
            Console.WriteLine($"Loading lua minigame file '{file}' as {type.GetName()}");
            // Loads through the instance ContentManager for user scripts and the shared content
            // otherwise; the result carries either an asset or a file, and the matching pending
            // table tracks it.
            var data = LoadResource(game.Content ?? Core.Content, type, file, isBuiltin);
            if (data.Asset is not null)
                loadingAssets[file] = data.Asset;
            else
                loadingFiles[file] = data.File;
            // The value is null until FinishLoadingLuaResources fills it in, which is why getters
            // report "not fully loaded" before then.
            var resource = new LuaResource(file, lastID++, null, isBuiltin, type);
            resourcesByName[resource.Name] = resource;
            resourcesById[resource.ID] = resource;
            return resource.ID;
        }

        /// <summary>
        /// Copies every finished load into its resource and drops it from the pending tables;
        /// unfinished loads stay for a later call. A loaded Maps.Map is wrapped in a new TileMap,
        /// and a loaded file is converted with FileToAsset.
        /// </summary>
        public static void FinishLoadingLuaResources(LuaMiniGame game)
        {
            var resourcesById = game.inst_resourcesById ?? static_resourcesById;
            var resourcesByName = game.inst_resources ?? static_resources;
            var loadingAssets = game.inst_loadingAssets ?? static_loadingAssets;
            var loadingFiles = game.inst_loadingFiles ?? static_loadingFiles;
            try
            {
                foreach (var pair in loadingAssets)
                {
                    if (!pair.Value.Loaded)
                        continue;
                    if (pair.Value is Maps.Map map)
                        resourcesByName[pair.Key].Value = new TileMap(map);
                    else
                        resourcesByName[pair.Key].Value = pair.Value;
                    deleteList.Add(pair.Key);
                }
                foreach (var x in deleteList)
                    loadingAssets.Remove(x);
                deleteList.Clear();
                foreach (var pair in loadingFiles)
                {
                    if (!pair.Value.Loaded)
                        continue;
                    resourcesByName[pair.Key].Value = FileToAsset(pair.Value);
                    deleteList.Add(pair.Key);
                }
                foreach (var x in deleteList)
                    loadingFiles.Remove(x);
            }
            finally
            {
                deleteList.Clear();
            }
        }
        /// <summary>
        /// True while any asset or file load is still pending in the tables this game uses.
        /// </summary>
        public static bool IsLoadingResources(LuaMiniGame game)
        {
            var loadingAssets = game.inst_loadingAssets ?? static_loadingAssets;
            var loadingFiles = game.inst_loadingFiles ?? static_loadingFiles;
            return loadingAssets.Count > 0 || loadingFiles.Count > 0;
        }
    }
}
