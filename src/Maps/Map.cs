/*
 * Loads a tile map asset from JSON text and turns it into per-session playable copies. Loading has
 * two phases: Load reads the file and, in its callback, parses the JSON and loads tilesets,
 * background, music, level entrances and cutscenes; FinalizeContent waits until those dependencies
 * report Loaded, then fills the map, computes TileHeights and raises the load events. MakeInstance
 * builds a MapInstance with cloned layers and entities, which picks its active layers for the
 * current character and serves tile queries and edits. The static GetBlocksInVolume gathers the
 * physics blocks that overlap a rectangle of tiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Franca;
using Franca.Audio;
using RalsaFen.Entities;

namespace RalsaFen.Maps {
    /// <summary>
    /// Asset template for one map file; gameplay works on MapInstance copies made by MakeInstance,
    /// which reach back to this object through Parent.
    /// </summary>
    public class Map : IAsset {
        /// <summary>
        /// Holds the player passed to MakeInstance only while that call is cloning and
        /// initialising, and is reset to null before it returns.
        /// </summary>
        public static PlayerType? TempActivePlayer;

        /// <summary>
        /// Default value, copied into every instance by MakeInstance.
        /// </summary>
        public double KillPlaneOffset = 5.0;
        public int Width, Height;
        public bool IsRoot = false;
        public HashSet<Map> MapRefs;
        public List<TilesetInfo> Tilesets;
        public List<MapLayer> Layers;
        public List<ISpecialArea> SpecialAreas;
        public List<Entity> Entities;
        public HeightLayerEntry[,] HeightLayer;
        public short[,] Heightmap;    //store the actual, absolute height values in world (not map) units
        public short[,] TileHeights; //store the addition for each tile as relative to the heightmap.
        public Map Background;
        public Music Music;
        public bool Topdown;
        public bool WaterLevel;
        public bool Arena, NoArenaExit;
        public string ArenaEndScene;
        public bool HideLevelIndicator;
        public bool IsBackground = false;
        public bool NoPlayerMinion = false;
        public Dictionary<int, PathNode> Paths;
        public Dictionary<int, string> LevelMap;
        public Dictionary<int, string> LevelEffects;
        public Dictionary<int, string> LevelWarps;
        public Dictionary<int, string> LevelChars;
        public bool HasLighting;
        public ZoneDestination DeathZone;
        public Map() {
            Tilesets = new List<TilesetInfo>();
            Layers = new List<MapLayer>();
            Entities = new List<Entity>();
            SpecialAreas = new List<ISpecialArea>();
            Paths = new Dictionary<int, PathNode>();
            LevelMap = new Dictionary<int, string>();
            LevelEffects = new Dictionary<int, string>();
            LevelWarps = new Dictionary<int, string>();
            LevelChars = new Dictionary<int, string>();
            // Cutscene lookups by character name ignore case.
            CharacterCutscenes = new Dictionary<string, CutsceneInfo>(StringHelper.CaseInsensitiveComparer);
            MapRefs = new HashSet<Map>();
        }
        public bool DisableWarp;
        public string CustomIndicator;
        public double? MirrorFloor;
        public bool GodMode;
        public bool DisableInventory;
        public bool NoTempState;
        public bool EdgeTiles;
        public bool NoMenuExit, InstantDeath;

        public CutsceneInfo DefaultCutscenes;
        public Dictionary<string, CutsceneInfo> CharacterCutscenes;
        /// <summary>
        /// The player value is turned into its cached name string, so the lookup matches
        /// CharacterCutscenes keys case-insensitively.
        /// </summary>
        public CutsceneInfo GetCutsceneInfo(PlayerType player) {
            return GetCutsceneInfo(StringCache.ToStringCached(player, (int)player));
        }
        /// <summary>
        /// Returns DefaultCutscenes when no entry exists for the character.
        /// </summary>
        public CutsceneInfo GetCutsceneInfo(string currentChar) {
            return CharacterCutscenes.TryGetValue(currentChar, out var ret) ? ret : DefaultCutscenes;
        }
        /// <summary>
        /// Copy depth differs per field: layers and entities are cloned, Tilesets and SpecialAreas
        /// get new lists holding the same items, the dictionaries are copied but share their
        /// values, and Heightmap and TileHeights are the same arrays, so writing to them changes
        /// every instance and this Map.
        /// </summary>
        public MapInstance MakeInstance(PlayerType activePlayer) {
            TempActivePlayer = activePlayer;
            var ret = new MapInstance(this) {
                Width = Width,
                Height = Height,
                HasLighting = HasLighting,
                Tilesets = Tilesets.ToList(),
                SpecialAreas = SpecialAreas.ToList()
            };
            // Layers and Entities must be set before Init, which walks both to pick active layers
            // and attach entities.
            ret.Layers = Layers.Select((l) => l.Clone()).ToList();
            ret.Entities = Entities.Select((e) => e.Clone()).ToList();
            ret.Heightmap = Heightmap;
            ret.TileHeights = TileHeights;
            ret.Paths = Paths.Select((kvp) => kvp).ToDictionary();
            ret.LevelMap = LevelMap.Select((kvp) => kvp).ToDictionary();
            ret.LevelEffects = LevelEffects.Select((kvp) => kvp).ToDictionary();
            ret.LevelWarps = LevelWarps.Select((kvp) => kvp).ToDictionary();
            ret.LevelChars = LevelChars.Select((kvp) => kvp).ToDictionary();
            ret.WaterLevel = WaterLevel;
            ret.KillPlaneOffset = KillPlaneOffset;
            ret.MirrorFloor = MirrorFloor;
            ret.GodMode = GodMode;
            ret.DisableInventory = DisableInventory;
            ret.NoMenuExit = NoMenuExit;

            ret.Init(activePlayer);

            TempActivePlayer = null;
            return ret;
        }

        /// <summary>
        /// Parsed map JSON, kept from Load until FinalizeContent has used it, then dropped.
        /// </summary>
        private JVal? jsonData;

        /// <summary>
        /// Pass one clears TileHeights; pass two stores each heightmap value at row y minus that
        /// height, so a cell at row 5 with height 3 marks row 2 with 3. Pass three walks down from
        /// each marked row, filling rows below with heights decreasing by one. HeightLayerArea
        /// entries are then moved out of SpecialAreas into HeightLayer.
        /// </summary>
        private void SetTileHeights() {
            // When either array is missing the whole method returns, so HeightLayerArea entries
            // also stay in SpecialAreas unprocessed.
            if (TileHeights == null || Heightmap == null) {
                return;
            }
            for (int i = 0; i < Width; i++) {
                for (int j = 0; j < Height; j++) {
                    // short.MinValue marks rows that no heightmap cell projects onto, so any real
                    // height wins the Math.Max below.
                    TileHeights[i, j] = short.MinValue;
                }
            }
            //find the new maximum for each column.
            for (int x = 0; x < Width; x++) {
                for (int y = 0; y < Height; y++) {
                    var value = Heightmap[x, y];
                    // Projected row; cells whose height lifts them above the top or pushes them
                    // past the bottom are skipped.
                    var py = y - value;
                    if (py < 0 || py >= Height) {
                        continue;
                    }
                    TileHeights[x, py] = Math.Max(TileHeights[x, py], value);
                }
            }
            //we then will recursively add 1 for each tile with a lower height, updating the maximum height as we go along.
            for (int x = 0; x < Width; x++) {
                for (int y = 0; y < Height - 1; y++) {
                    // Unmarked rows hold short.MinValue, which makes relativeY negative, so they
                    // are skipped by the bounds check.
                    var height = TileHeights[x, y];
                    // find the true Y position we need to iterate from by taking out the height
                    var relativeY = y + height + 1;
                    if (relativeY < 0 || relativeY >= Height) {
                        continue;
                    }
                    // find the value of the next tile to see if the tile is larger
                    var nextHeight = Heightmap[x, relativeY];
                    // find the difference and iterate downward if the current if the current tile is taller.
                    var diff = height - nextHeight;
                    // With Heightmap[x, 6] equal to 1 the difference is 2, so rows 3 and 4 receive
                    // heights 2 and 1, and the outer loop resumes after row 4.
                    if (diff > 0) {
                        for (int k = 0; k < diff; ++k) {
                            y++;
                            TileHeights[x, y] = Math.Max(TileHeights[x, y], --height);
                        }
                    }
                }
            }
            // Walks backwards so RemoveAt does not shift an entry that has not been visited yet.
            for (int i = SpecialAreas.Count - 1; i >= 0; i--) {
                if (SpecialAreas[i] is HeightLayerArea area) {
                    SpecialAreas.RemoveAt(i);
                    var rect = area.Area;
                    var rectangle = Rectangle.FromLTRB(rect.Left.Round(), rect.Top.Round(), rect.Right.Round(), rect.Bottom.Round());
                    // Stays 0 when no layer name matches TargetLayer case-insensitively.
                    ushort layerID = 0;
                    foreach (var layer in Layers) {
                        if (StringHelper.CaseInsensitiveComparer.Equals(area.TargetLayer, layer.Name)) {
                            layerID = layer.ID;
                            break;
                        }
                    }
                    var heightUnder = Core.WorldHeightToMap(area.HeightUnder);
                    // HeightLayer is indexed directly, so it must already be sized to at least
                    // Width by Height whenever such an area exists; points outside the map are
                    // skipped.
                    foreach (var point in rectangle.Points) {
                        if (point.X < 0 || point.Y < 0 || point.X >= Width || point.Y >= Height) {
                            continue;
                        }
                        HeightLayer[point.X, point.Y] = new HeightLayerEntry(layerID, heightUnder);
                    }
                }
            }
        }

        public string MapName { get; set; }
        public event AssetLoadedHandler OnLoad;
        /// <summary>
        /// Raised for every map, after that map's own OnLoad handlers.
        /// </summary>
        public static Action<Map> OnMapLoaded;
        /// <summary>
        /// Meant to be called repeatedly: it returns without doing anything until the JSON has been
        /// parsed and every referenced tileset and the background report Loaded.
        /// </summary>
        public void FinalizeContent() {
            if (Loaded) {
                return;
            }
            if (!jsonData.HasValue) {
                return;
            }
            if (Tilesets != null) {
                foreach (var tileset in Tilesets) {
                    if (tileset.Tileset != null && !tileset.Tileset.Loaded) {
                        return;
                    }
                }
            }
            if (Background != null && !Background.Loaded) {
                return;
            }
            bool debug = false;

            if (Core.CustomLevelLoader != null) {
                debug = false;
            }

            // With debug false the guarded branch runs: errors go to CustomLevelLoader.OnError
            // when one is set and are rethrown otherwise.
            if (debug) {
                TiledMapReader.LoadFromJson(jsonData.Value, this);
                SetTileHeights();
            } else {
                try {
                    TiledMapReader.LoadFromJson(jsonData.Value, this);
                    SetTileHeights();
                } catch (Exception e) {
                    if (Core.CustomLevelLoader != null) {
                        Core.CustomLevelLoader.OnError(e);
                    } else {
                        throw;
                    }
                }
            }
            // Reached after success or after CustomLevelLoader has handled an error; clearing
            // jsonData afterwards makes later calls return at the HasValue check.
            Ready = true;
            OnLoad?.Invoke(this);
            OnMapLoaded?.Invoke(this);
            jsonData = null;
        }

        /// <summary>
        /// args[0] sets IsBackground and args[1] marks a minigame map for tileset loading; each
        /// defaults to false when absent, and a value that is not a bool fails the cast.
        /// </summary>
        public void Load(ContentManager content, string file, string name, params object[] args) {
            Content = content;
            Name = name;
            Filename = file;
            MapName = Platform.GetFileNameWithoutExtension(Filename);
            IsBackground = args != null && args.Length > 0 ? (bool)args[0] : false;
            bool isMinigameMap = args != null && args.Length > 1 ? (bool)args[1] : false;
            Action tryBody = () => {
                TiledMapReader.LoadTilesets(jsonData.Value, this, isMinigameMap);
                TiledMapReader.LoadBackground(jsonData.Value, this);
                TiledMapReader.LoadMusic(jsonData.Value, this);
                TiledMapReader.LoadLevelEntrances(jsonData.Value, this);
                TiledMapReader.LoadCutscenes(jsonData.Value, this);
            };
            // Parsing and all later steps run inside the file callback; errors are rethrown only
            // when no CustomLevelLoader is installed.
            Franca.File.Load<Franca.Text.TextFile>(file, (f) => {
                string str = ((FileResult<Franca.Text.TextFile>)f).Value.Contents;
                TryLoad(() => { jsonData = JVal.Parse(str); tryBody(); }, Core.CustomLevelLoader == null);
            });
        }
        /// <summary>
        /// Runs the load steps followed by FinalizeContent and returns false when an error was
        /// handed to CustomLevelLoader; Load does not use the result.
        /// </summary>
        private bool TryLoad(Action tryBody, bool rethrow) {
            bool debug = false;

            if (Core.CustomLevelLoader != null) {
                debug = false;
            }

            if (debug) {
                try {
                    tryBody();
                    FinalizeContent();
                } catch {
                    if (rethrow) {
                        throw;
                    } else {
                        return false;
                    }
                }
            } else {
                try {
                    tryBody();
                    FinalizeContent();
                } catch (TiledFormatException e) {
                    if (rethrow) {
                        throw;
                    } else {
                        if (Core.CustomLevelLoader != null) {
                            Core.CustomLevelLoader.OnError(e);
                        }
                        return false;
                    }
                } catch (TiledVersionException e) {
                    if (rethrow) {
                        throw;
                    } else {
                        if (Core.CustomLevelLoader != null) {
                            Core.CustomLevelLoader.OnError(e);
                        }
                        return false;
                    }
                } catch (Exception e) {
                    if (rethrow) {
                        Exception versionException = null;
                        try {
                            versionException = TiledMapReader.CheckSupportedVersion(Filename, jsonData.Value, e);
                        }
                        catch {
                            versionException = null;
                        }
                        if (versionException != null) {
                            throw versionException;
                        }
                        throw TiledMapReader.GetFormatException(Filename, e);
                    } else {
                        if (Core.CustomLevelLoader != null) {
                            Core.CustomLevelLoader.OnError(e);
                        }
                        return false;
                    }
                }
            }

            return true;
        }


        public bool Loaded { get; set; }
        public string Name { get; set; }
        public bool Ready { get; set; }
        public string Filename { get; set; }
        public ContentManager Content { get; set; }

        /// <summary>
        /// Every call clears and refills the one static list, so an enumerator from an earlier call
        /// must not be used after a later call, since List enumerators throw once their list
        /// changes.
        /// </summary>
        public static List<PhysicsBlock>.Enumerator GetBlocksInVolume(MapInstance map, Rectangle volume, List<MapLayer> layers) {
            GetBlocksInVolume(map, volume, layers, ref getBlocksList);
            return getBlocksList.GetEnumerator();
        }
        /// <summary>
        /// Shared result buffer for the enumerator overload; its contents are replaced on each
        /// call.
        /// </summary>
        private static List<PhysicsBlock> getBlocksList;
        /// <summary>
        /// The results list is created when null and otherwise reused after Clear, so callers can
        /// pass the same list every frame.
        /// </summary>
        public static void GetBlocksInVolume(MapInstance map, Rectangle volume, List<MapLayer> layers, ref List<PhysicsBlock> results) {
            if (results == null) {
                results = new List<PhysicsBlock>();
            }
            results.Clear();
            var volumeBorder = volume.Inflate(1);

            // For maps with EdgeTiles, when the grown volume crosses the left edge or reaches the
            // right edge, one entity-typed block per row of the volume is added at x -255 or at x
            // Width.
            if (map.Parent.EdgeTiles) {
                if (volumeBorder.Left < 0) {
                    for (int y = volume.Top; y < volume.Bottom; y++) {
                        var block = new PhysicsBlock(null, -255, y, TileID.EntityID, 255f, 1f);
                        results.Add(block);
                    }
                }
                if (volumeBorder.Right >= map.Width) {
                    for (int y = volume.Top; y < volume.Bottom; y++) {
                        var block = new PhysicsBlock(null, map.Width, y, TileID.EntityID, 255f, 1f);
                        results.Add(block);
                    }
                }
            }

            for (int i = 0; i < layers.Count; i++) {
                MapLayer layer = layers[i];
                // Moving or runtime layers scan the grown volume and sample the tile under each
                // point after removing the layer offset; with Offset.X 0.5, px 3 reads tile 2 and
                // emits a block at x 2.5.
                if (layer.Offset != Vector2.Zero || layer.Runtime != null) {
                    for (int py = volumeBorder.Top; py < volumeBorder.Bottom; py++) {
                        for (int px = volumeBorder.Left; px < volumeBorder.Right; px++) {
                            var x = (px - layer.Offset.X).Floor();
                            var y = (py - layer.Offset.Y).Floor();
                            var relativeX = x - layer.Area.Left;
                            var relativeY = y - layer.Area.Top;

                            if (layer.Area.Contains(x, y)) {
                                var tileID = layer.Tiles[relativeX, relativeY].ID;
                                if (tileID != default(TileID)) {
                                    var tile = map.GetTile(tileID);
                                    float thickness = 1f;
                                    if (tile.IsPlatform) {
                                        thickness = tile.PlatformThickness;
                                    }
                                    results.Add(new PhysicsBlock(layer, x + (float)layer.Offset.X, y + (float)layer.Offset.Y, tileID, 1f, thickness));
                                }
                            }
                        }
                    }
                } else {
                    // Static layers scan only the volume itself, with y clamped into the layer's
                    // rows, so points above or below the layer sample its top or bottom row.
                    for (int py = volume.Top; py < volume.Bottom; py++) {
                        for (int px = volume.Left; px < volume.Right; px++) {
                            var y = py.Clamp(layer.Area.Top, layer.Area.Bottom - 1);
                            var relativeX = px - layer.Area.Left;
                            var relativeY = y - layer.Area.Top;

                            if (layer.Area.Contains(px, y)) {
                                var tileID = layer.Tiles[relativeX, relativeY].ID;
                                if (tileID != default(TileID)) {
                                    var tile = map.GetTile(tileID);
                                    // A clamped sample produces a block only for standard blocks,
                                    // which thus extend in their column beyond the layer: with
                                    // layer rows 0 to 9, py -3 reads row 0 and emits a block at
                                    // row -3 if that tile is standard.
                                    if (tile.IsStandardBlock || y == py) {
                                        float thickness = 1f;
                                        if (tile.IsPlatform) {
                                            thickness = tile.PlatformThickness;
                                        }
                                        results.Add(new PhysicsBlock(layer, px, py, tileID, 1f, thickness));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runtime copy of a Map for one session; it owns its layer and entity clones, and changes made
    /// through its tile methods stay in this instance.
    /// </summary>
    public class MapInstance {
        public int Width, Height;
        public List<MapLayer> ActiveLayers;
        public List<TilesetInfo> Tilesets;
        public List<MapLayer> Layers;
        public List<Entity> Entities;
        public List<ISpecialArea> SpecialAreas;
        public short[,] Heightmap;
        public short[,] TileHeights;
        public Dictionary<int, PathNode> Paths;
        public Dictionary<int, string> LevelMap;
        public Dictionary<int, string> LevelEffects;
        public Dictionary<int, string> LevelWarps;
        public Dictionary<int, string> LevelChars;
        public int NextEntID {
            get;
            set;
        }
        public Vector2 Checkpoint {
            get;
            protected set;
        }
        /// <summary>
        /// Tile position to level index, filled from the active layers during Init.
        /// </summary>
        public Dictionary<Point, int> LevelEntrances;
        public bool HasLighting;
        public bool WaterLevel;
        public double KillPlaneOffset;
        public double? MirrorFloor;
        public bool GodMode;
        public bool DisableInventory;
        public bool NoMenuExit;
        
        // Allow accessing the parent map object.
        public Map Parent;

        public MapInstance(Map map) {
            Parent = map;
        }

        /// <summary>
        /// Must run after Layers and Entities are assigned. It attaches entities to this instance,
        /// makes their FixedRngHash non-zero, and collects active layers and their level entrances.
        /// </summary>
        public void Init(PlayerType activePlayer) {
            
            // Entity IDs handed out later start at 0x010000 unless there are more entities than
            // that.
            NextEntID = Math.Max(Entities.Count, 0x010000);
            int i = 0;
            foreach (var entity in Entities) {
                entity.Map = this;
                // Prevent randomized hash combinations from becoming 0
                unchecked {
                    entity.FixedRngHash = entity.FixedRngHash * -1521134295 + i.GetHashCode();
                }
                if (entity.FixedRngHash == 0) {
                    entity.FixedRngHash = 1;
                }
            }
            LevelEntrances = new Dictionary<Point, int>();

            ActiveLayers = new List<MapLayer>();
            string activeStr = StringCache.ToStringCached(activePlayer, (int)activePlayer);
            foreach (var layer in Layers) {
                if (layer.Visible) {
                    // Only visible layers with no character requirement or one matching the active
                    // player's name, compared case-insensitively, become active, in Layers order.
                    if (layer.RequireChar.IsNullOrEmpty(false) || StringHelper.CaseInsensitiveComparer.Equals(activeStr, layer.RequireChar)) {
                        ActiveLayers.Add(layer);
                        // Entrances found in a later layer overwrite those at the same point from
                        // an earlier one.
                        SetEntrancesFromLayer(layer);
                    }
                }
            }
        }
        public void SetCheckpoint(Vector2 position) {
            Checkpoint = position;
        }
        // adds all the level entrances from this layer.
        public void SetEntrancesFromLayer(MapLayer layer) {
            for (int x = 0; x < Width; x++) {
                for (int y = 0; y < Height; y++) {
                    var point = new Point(x, y);
                    if (layer.Area.Contains(point)) {
                        var tile = layer.Tiles[x - layer.Area.Left, y - layer.Area.Top];
                        var tileInfo = GetTile(tile.ID);
                        if (tileInfo.Overworld.IsLevel) {
                            LevelEntrances[point] = tileInfo.Overworld.LevelIndex;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Entity IDs, and tileset entries that are null, resolve to StandardTile.
        /// </summary>
        public TileInfo GetTile(TileID tileID) {
            if (tileID == TileID.EntityID) {
                return StandardTile;
            } else {
                return Tilesets[tileID.Tileset].Tileset[tileID.Tile] ?? StandardTile;
            }
        }

        public static readonly TileInfo StandardTile = new TileInfo(0, null, new Franca.Rectangle[] { Franca.Rectangle.Empty });
        /// <summary>
        /// Same as StandardTile but with PlatformThickness NaN.
        /// </summary>
        public static readonly TileInfo PlatformTile = new TileInfo(0, null, new Franca.Rectangle[] { Franca.Rectangle.Empty }) { PlatformThickness = float.NaN };

        // removes the tile referenced by the PhysicsBlock.
        public void RemoveTile(PhysicsBlock block) {
            if (block.TileID == TileID.EntityID) {
                return;
            }
            if (block.Layer != null) {
                // The offset is removed to get back the tile index; the 1e-4 nudge makes a value
                // like 2.99999 from float rounding floor to 2.99999 plus the nudge, which is 3.
                int x = (block.X - block.Layer.Offset.X + 1e-4).Floor();
                int y = (block.Y - block.Layer.Offset.Y + 1e-4).Floor();
                var layer = block.Layer;
                if (layer.Area.Contains(x, y)) {
                    int relativeX = x - layer.Area.Left;
                    int relativeY = y - layer.Area.Top;
                    // The tile is cleared only while it still holds the block's ID, so a block
                    // gathered earlier does not erase a tile placed there since.
                    if (layer.Tiles[relativeX, relativeY].ID == block.TileID) {
                        layer.Tiles[relativeX, relativeY] = new MapTile(default(TileID));
                    }
                }
            } else {
                // Without a layer, the matching tile is cleared in every active layer that covers
                // the point.
                int x = ((double)block.X).Floor();
                int y = ((double)block.Y).Floor();
                foreach (var layer in ActiveLayers) {
                    if (layer.Area.Contains(x, y)) {
                        int relativeX = x - layer.Area.Left;
                        int relativeY = y - layer.Area.Top;
                        if (layer.Tiles[relativeX, relativeY].ID == block.TileID) {
                            layer.Tiles[relativeX, relativeY] = new MapTile(default(TileID));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 for points off the map or when there is no heightmap; the value is in world
        /// units.
        /// </summary>
        public float GetHeight(int x, int z) {
            if (Heightmap == null || x < 0 || z < 0 || x >= Width || z >= Height) {
                return 0f;
            }
            return (float)Core.MapHeightToWorld(Heightmap[x, z]);
        }
        //height in game units
        public float GetHeightPixels(int x, int z) {
            if (Heightmap == null || x < 0 || z < 0 || x >= Width || z >= Height) {
                return 0f;
            }
            // Same world height scaled by 16.
            return (float)Core.MapHeightToWorld(Heightmap[x, z]) * 16f;
        }

        /// <summary>
        /// Resumable search: searchStartIndex moves past each area that contains the point, even
        /// one that is not a T, so repeated calls yield successive matches. With containing areas
        /// at indexes 0 and 3 and a start of 0, calls return area 0 (start becomes 1), then area 3
        /// (start becomes 4), then null.
        /// </summary>
        public T GetSpecialArea<T>(double x, double y, bool reverse, ref int searchStartIndex) where T : class, ISpecialArea {
            int ix = x.Floor();
            int iy = y.Floor();
            for (int i = searchStartIndex; reverse ? i >= 0 : i < SpecialAreas.Count; i += reverse ? -1 : 1) {
                var area = SpecialAreas[i];
                if (area != null && area.Area.Contains(ix, iy)) {
                    searchStartIndex = (reverse ? i - 1 : i + 1);
                    if (area is T result) {
                        return result;
                    }
                }
            }
            return null;
        }

        public Entity GetNearestPlayer(double x = 0, double y = 0, double maxDist = double.MaxValue) {
            return GetNearestPlayer<Entity>(x, y, maxDist);
        }
        public Entity GetNearestPlayer<T>(double x, double y, double maxDist = double.MaxValue) where T : Entity {
            Vector2 pt = new Vector2(x, y);
            Entity nearest = null;
            // Squared distances are compared to avoid square roots; the default maxDist squares to
            // infinity, so nothing is excluded.
            double min = maxDist;
            min *= min;
            foreach (var entity in Entities) {
                // Only Player entities with IsPlayer set that are also assignable to T count; with
                // strict less-than, the first of equally near players wins.
                if (entity is Player player && player.IsPlayer) {
                    var dist = (new Vector2(player.X, player.Y) - pt).LengthSquared();
                    if (dist < min && typeof(T).IsAssignableFrom(entity.GetType())) {
                        min = dist;
                        nearest = player;
                    }
                }
            }
            return nearest;
        }

        /// <summary>
        /// Checks active layers that block, in order, and returns true at the first non-blank tile
        /// at the point; tile IDs outside the tilesets count as not blocking.
        /// </summary>
        public bool IsBlockingTile(double x, double y) {
            foreach (var layer in ActiveLayers) {
                int ix = (x - layer.Offset.X + 1e-4).Floor();
                int iy = (y - layer.Offset.Y + 1e-4).Floor();
                if (layer.Blocks && layer.Area.Contains(ix, iy)) {
                    var relativeX = ix - layer.Area.Left;
                    var relativeY = iy - layer.Area.Top;
                    ushort tile = layer.Tiles[relativeX, relativeY].ID.Tile;
                    ushort tilesetIndex = layer.Tiles[relativeX, relativeY].ID.Tileset;
                    if (tilesetIndex >= 0 && tilesetIndex < Tilesets.Count) {
                        var tilesetInfo = Tilesets[tilesetIndex];
                        if (tilesetInfo.Tileset != null && tile < tilesetInfo.Tileset.Count) {
                            var tileObj = tilesetInfo.Tileset[tile];
                            if (tileObj != null && !tileObj.IsBlank) {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Looks only at the first layer, active or not, whose name matches case-insensitively; a
        /// null name or a point outside that layer leaves tilesetName null and tileID 0.
        /// </summary>
        public void GetTile(int x, int y, string layerName, out string tilesetName, out int tileID) {
            tilesetName = null;
            tileID = 0;
            if (layerName == null) {
                return;
            }
            foreach (var layer in (layerName == null ? ActiveLayers : Layers)) {
                if (layerName == null || StringHelper.CaseInsensitiveComparer.Equals(layer.Name, layerName)) {
                    if (!layer.Area.Contains(x, y)) {
                        break;
                    }
                    var relativeX = x - layer.Area.Left;
                    var relativeY = y - layer.Area.Top;
                    tileID = layer.Tiles[relativeX, relativeY].ID.Tile;
                    ushort tilesetIndex = layer.Tiles[relativeX, relativeY].ID.Tileset;
                    if (tilesetIndex >= 0 && tilesetIndex < Tilesets.Count && Tilesets[tilesetIndex].Tileset != null) {
                        tilesetName = Tilesets[tilesetIndex].Tileset.TilesetName;
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Finds the first tileset with a matching name and builds the TileID from its index and
        /// the tile's own ID; object tilesets and out-of-range IDs change nothing.
        /// </summary>
        public void SetTile(int x, int y, string layerName, string tilesetName, int tileID) {
            if (tilesetName == null) {
                return;
            }
            for (int i = 0; i < Tilesets.Count; i++) {
                var tilesetInfo = Tilesets[i];
                if (StringHelper.CaseInsensitiveComparer.Equals(tilesetInfo.Tileset.TilesetName, tilesetName)) {
                    var tileset = tilesetInfo.Tileset;
                    if (tileset.IsObjectTileset || tileID < 0 || tileID >= tileset.Count) {
                        break;
                    }
                    TileInfo tile = tileset[tileID];
                    SetTile(layerName, x, y, new MapTile(new TileID(i, tile.ID)));
                    break;
                }
            }
        }
        /// <summary>
        /// Writes into the first matching layer only; with a null name that is the first active
        /// layer, and a point outside it is not tried on any other layer.
        /// </summary>
        public void SetTile(string layerName, int x, int y, MapTile tile) {
            foreach (var layer in (layerName == null ? ActiveLayers : Layers)) {
                if (layerName == null || StringHelper.CaseInsensitiveComparer.Equals(layer.Name, layerName)) {
                    if (!layer.Area.Contains(x, y)) {
                        break;
                    }
                    var relativeX = x - layer.Area.Left;
                    var relativeY = y - layer.Area.Top;
                    layer.Tiles[relativeX, relativeY] = tile;
                    break;
                }
            }
        }
        /// <summary>
        /// With no name this clears the tile in the first active layer only.
        /// </summary>
        public void RemoveTile(int x, int y, string layerName = null) {
            SetTile(layerName, x, y, new MapTile(default(TileID)));
        }
        /// <summary>
        /// Names are compared exactly here, not case-insensitively, and the last match wins when
        /// names repeat. Every tile ID that points at the destination index then resolves through
        /// the source tileset, and the parent Map's list is left unchanged.
        /// </summary>
        public void OverwriteTileset(string destName, string sourceName) {
            int srcIndex = -1;
            int dstIndex = -1;
            for (int i = 0; i < Tilesets.Count; i++) {
                var tileset = Tilesets[i];
                if (tileset.Tileset.TilesetName == sourceName) {
                    srcIndex = i;
                }
                if (tileset.Tileset.TilesetName == destName) {
                    dstIndex = i;
                }
            }
            if (srcIndex < 0 || dstIndex < 0) {
                System.Console.WriteLine("Failed to replace tileset '" + destName + "' with tileset '" + sourceName + "' in map '" + Parent.MapName + "'");
                return;
            }
            Tilesets[dstIndex] = Tilesets[srcIndex];
        }

        /// <summary>
        /// Adds the first layer with that name that is not active yet, then re-sorts the active
        /// layers by ID so they follow layer ID order.
        /// </summary>
        public void MakeActiveLayer(string name) {
            bool success = false;
            foreach (var layer in Layers) {
                if (StringHelper.CaseInsensitiveComparer.Equals(name, layer.Name) && !ActiveLayers.Contains(layer)) {
                    ActiveLayers.Add(layer);
                    success = true;
                    break;
                }
            }
            if (success) {
                ActiveLayers.Sort((a, b) => a.ID - b.ID);
            } else {
                System.Console.WriteLine("Warning! Could not make layer '" + name + "' an active layer in map '" + Parent.MapName + "': layer not found or already active");
            }
        }
        /// <summary>
        /// Leaving the loop right after Remove keeps the foreach from touching the changed list,
        /// which would throw.
        /// </summary>
        public void RemoveActiveLayer(string name) {
            bool success = false;
            foreach (var layer in ActiveLayers) {
                if (StringHelper.CaseInsensitiveComparer.Equals(name, layer.Name)) {
                    ActiveLayers.Remove(layer);
                    success = true;
                    break;
                }
            }
            if (!success) {
                System.Console.WriteLine("Warning! Could not deactivate layer '" + name + "' in map '" + Parent.MapName + "': layer not found or already inactive");
            }
        }
        /// <summary>
        /// Returns the first layer whose name matches case-insensitively, or null when none matches
        /// or the chosen list is not set yet.
        /// </summary>
        public MapLayer GetLayer(string name, bool active = false) {
            var layers = active ? ActiveLayers : Layers;
            if (layers != null) {
                foreach (var layer in layers) {
                    if (StringHelper.CaseInsensitiveComparer.Equals(layer.Name, name)) {
                        return layer;
                    }
                }
            }
            return null;
        }

    }
}
