/*
 * Holds one player's progress on an overworld map and writes it to, and reads it from, the save
 * format. It keeps named positions and facing directions, which levels are cleared by number or by
 * entity name, and which level is being played. EnterLevel, ClearCurrent and ExitLevel work as a
 * sequence around a level: ClearCurrent reads the level stored by EnterLevel, and ExitLevel resets
 * it. Save writes empty strings for null names and Load turns them back into null. Load fills this
 * same instance, using its player to build the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Franca;
using RalsaFen.Entities;
using RalsaFen.Maps;

namespace RalsaFen
{
    public class OverworldState : ISavable, ILoadable<OverworldState>
    {
        /// <summary>
        /// short.MinValue (-32768) marks the village. Because it is negative, the level indicator
        /// shows only the world, and ClearCurrent skips it without logging.
        /// </summary>
        public const int VillageLevelIndex = short.MinValue;

        public MapInstance Map;
        public Dictionary<string, Point> Positions;
        public Dictionary<string, InputDirection> NodeDirs;
        /// <summary>
        /// Loaded back into a plain list, and HaveEffectsBeenInitialized is reset on load alongside
        /// it.
        /// </summary>
        public List<string> CompletedEffects;
        public int WorldIndex;

        /// <summary>
        /// Set to true by ExitLevel each time a level is left.
        /// </summary>
        public bool IsEnemyTurn;

        /// <summary>
        /// A value of -1 means no numbered level is active.
        /// </summary>
        int currentLevel;
        /// <summary>
        /// When set, ClearCurrent clears by this name instead of by currentLevel.
        /// </summary>
        string levelEntityName;
        /// <summary>
        /// Used by Load to build the map instance for this player.
        /// </summary>
        PlayerType player;

        public OverworldState(PlayerType player)
        {
            this.player = player;

            ClearedLevels = new HashSet<int>();
            ClearedEntityLevels = new HashSet<string>();

            currentLevel = -1;
            LastClearedLevel = -1;
            levelEntityName = null;

            // Names differing only in case share one entry.
            Positions = new Dictionary<string, Point>(StringHelper.CaseInsensitiveComparer);
            NodeDirs = new Dictionary<string, InputDirection>(StringHelper.CaseInsensitiveComparer);
            CompletedEffects = new List<string>();
        }

        public OverworldState(PlayerType player, MapInstance map, int worldIndex)
            : this(player)
        {
            Map = map;
            WorldIndex = worldIndex;
        }

        /// <summary>
        /// A null name returns false with Point.Zero instead of being looked up.
        /// </summary>
        public bool TryGetPosition(string name, out Point pos)
        {
            if (name == null)
            {
                pos = Point.Zero;
                return false;
            }

            return Positions.TryGetValue(name, out pos);
        }

        public void StorePosition(Entity ent, Point pos)
        {
            StorePosition(ent.Name, pos);
        }

        /// <summary>
        /// A null name is logged and ignored rather than stored.
        /// </summary>
        public void StorePosition(string name, Point pos)
        {
            if (name == null)
            {
                Console.WriteLine("Bad null name in OverworldState.StorePosition");
                return;
            }

            Positions[name] = pos;
        }

        public bool TryGetNodeDir(string name, out InputDirection dir)
        {
            if (name == null)
            {
                dir = InputDirection.None;
                return false;
            }

            return NodeDirs.TryGetValue(name, out dir);
        }

        public void StoreNodeDir(Entity ent, InputDirection dir)
        {
            StoreNodeDir(ent.Name, dir);
        }

        public void StoreNodeDir(string name, InputDirection dir)
        {
            if (name == null)
            {
                Console.WriteLine("Bad null name in OverworldState.StoreNodeDir");
                return;
            }

            NodeDirs[name] = dir;
        }

        /// <summary>
        /// Example: WorldIndex 3 and currentLevel 2 give "3-2". With no level, or when the current
        /// map hides the indicator, the result is "W3".
        /// </summary>
        public string GetCurrentLevelIndicatorString()
        {
            bool hideLevelIndicator = false;
            Game game = Core.CurrentMode as Game;
            // Checks each link in turn, so a missing game, map or map parent falls back to showing
            // the level number.
            if(game != null && game.Map != null && game.Map.Parent != null && game.Map.Parent.HideLevelIndicator)
            {
                hideLevelIndicator = true;
            }

            if (currentLevel < 0 || hideLevelIndicator)
                return GetWorldIndicatorString();
            else
                return StringCache.Format("{0}-{1}", 
                    args0: WorldIndexToString(), 
                    args1: StringCache.ToStringCached(currentLevel));
        }

        public string GetWorldIndicatorString()
        {
            return StringCache.Format("W{0}",
                    args0: WorldIndexToString());
        }

        /// <summary>
        /// A CustomWorldIndex replaces the number in both indicator strings, for example "X-2".
        /// </summary>
        public string WorldIndexToString()
        {
            if (CustomWorldIndex != null)
                return CustomWorldIndex;
            else
                return StringCache.ToStringCached(WorldIndex);
        }

        public void EnterLevel(int level)
        {
            currentLevel = level;
        }
        
        public void EnterLevel(string entityName)
        {
            // Does not reset currentLevel, and ClearCurrent gives the entity name priority while
            // it is set.
            levelEntityName = entityName;
        }

        public void ExitLevel()
        {
            // Resets both level markers, so a later ClearCurrent without a new EnterLevel logs and
            // does nothing.
            currentLevel = -1;
            levelEntityName = null;
            IsEnemyTurn = true;
        }

        public void ClearLevel(int index)
        {
            if (Map == null)
            {
                Console.WriteLine("Cannot clear current level because MapInstance Map was null");
                return;
            }

            // Clearing an already cleared level leaves LastClearedLevel unchanged, so it names the
            // most recent first-time clear.
            if (!ClearedLevels.Contains(index))
            {
                ClearedLevels.Add(index);
                LastClearedLevel = index;
            }
        }

        public void ClearLevel(string entityName)
        {
            if (Map == null)
            {
                Console.WriteLine("Cannot clear current level because MapInstance Map was null");
                return;
            }

            if (entityName == null)
            {
                Console.WriteLine("Cannot clear current level because entityName was null");
                return;
            }

            if (!ClearedEntityLevels.Contains(entityName))
            {
                ClearedEntityLevels.Add(entityName);
                LastClearedEntityLevel = entityName;
            }
        }

        /// <summary>
        /// Example: after EnterLevel(4) it clears 4, and after EnterLevel("Gate") it clears "Gate"
        /// even if a number is also set.
        /// </summary>
        public void ClearCurrent()
        {
            if (Map == null)
            {
                Console.WriteLine("Cannot clear current level because MapInstance Map was null");
                return;
            }

            // Village visits are not recorded as cleared.
            if (currentLevel == VillageLevelIndex)
            {
                return;
            }

            if(currentLevel < 0 && levelEntityName == null)
            {
                Console.WriteLine("Cannot clear current level because currentLevel was less than zero and levelEntityName was null");
                return;
            }

            if (levelEntityName != null)
                ClearLevel(levelEntityName);
            else
                ClearLevel(currentLevel);
        }

        public void Save(BinJsonWriter writer)
        {
            using (writer.OpenObject())
            {
                // An absent map is saved as an empty name, which Load reads back as no map.
                writer.Write("MapName", Map == null ? "" : Map.Parent.MapName);

                using (writer.OpenObject("Positions"))
                {
                    foreach (var position in Positions)
                    {
                        writer.Write(position.Key, position.Value);
                    }
                }

                using (writer.OpenObject("NodeDirs"))
                {
                    foreach (var nodeDir in NodeDirs)
                    {
                        // Directions are saved as text and read back through
                        // GetInputDirectionPairs.
                        writer.Write(nodeDir.Key, nodeDir.Value.ToStringCached());
                    }
                }

                writer.Write("WorldIndex", WorldIndex);
                writer.Write("IsEnemyTurn", IsEnemyTurn);

                writer.Write("CurrentLevel", currentLevel);
                writer.Write("LevelEntityName", levelEntityName ?? "");
                writer.Write("LastClearedLevel", LastClearedLevel);
                writer.Write("LastClearedEntityLevel", LastClearedEntityLevel ?? "");

                writer.Write("ClearedLevels", ClearedLevels);
                writer.Write("ClearedEntityLevels", ClearedEntityLevels);

                writer.Write("CustomWorldIndex", 
                    CustomWorldIndex == null ? JVal.Null : new JVal(CustomWorldIndex));

                writer.Write("CompletedEffects", CompletedEffects);
            }
        }

        /// <summary>
        /// Fills this instance in place and returns it. Throws SaveCorruptionException if the JSON
        /// is not an object or names a map with no asset.
        /// </summary>
        public OverworldState Load(JVal json)
        {
            if (!json.IsObject)
                throw new SaveCorruptionException("OverworldState must be an object");

            string levelName = json.GetString("MapName");

            if (levelName.IsNullOrEmpty())
            {
                Map = null;
            }
            else
            {
                Map levelAsset = Assets.GetMap(levelName);
                if (levelAsset == null)
                    throw new SaveCorruptionException("Map '" + levelName + "' found in save file has no corresponding asset");

                // Built for this instance's player, so the state must be constructed with the
                // right player before loading.
                Map = levelAsset.MakeInstance(player);
            }

            Positions = json.GetPointPairs("Positions").ToDictionary();
            NodeDirs = json.GetInputDirectionPairs("NodeDirs").ToDictionary();
            WorldIndex = json.GetInt("WorldIndex");
            IsEnemyTurn = json.GetBool("IsEnemyTurn");

            // Saves without these keys fall back to -1, meaning none.
            currentLevel = json.GetInt("CurrentLevel", -1);
            levelEntityName = json.GetString("LevelEntityName");
            if (levelEntityName.IsNullOrEmpty())
                levelEntityName = null;
            LastClearedLevel = json.GetInt("LastClearedLevel", -1);
            LastClearedEntityLevel = json.GetString("LastClearedEntityLevel");
            if (LastClearedEntityLevel.IsNullOrEmpty())
                LastClearedEntityLevel = null;
        
            ClearedLevels = new HashSet<int>(json.GetInts("ClearedLevels"));
            ClearedEntityLevels = new HashSet<string>(json.GetStrings("ClearedEntityLevels"));

            CustomWorldIndex = json.GetString("CustomWorldIndex", null);

            CompletedEffects = new List<string>(json.GetStrings("CompletedEffects"));
            // Marks the loaded state's effects as not yet initialized.
            HaveEffectsBeenInitialized = false;

            return this;
        }

        public int LastClearedLevel
        {
            get;
            set;
        }

        public string LastClearedEntityLevel
        {
            get;
            set;
        }

        public int CurrentLevel
        {
            get { return currentLevel; }
        }

        public HashSet<int> ClearedLevels
        {
            get;
            private set;
        }

        public HashSet<string> ClearedEntityLevels
        {
            get;
            private set;
        }

        public string CustomWorldIndex
        {
            get;
            set;
        }

        public bool HaveEffectsBeenInitialized
        {
            get;
            set;
        }

        /// <summary>
        /// A missing map reports true; otherwise the map's DisableWarp setting decides.
        /// </summary>
        public bool CanWarp
        {
            get
            {
                if (Map == null || Map.Parent == null)
                {
                    //Default to true, so that the dev menu works properly
                    return true;
                }
                else
                {
                    return !Map.Parent.DisableWarp;
                }
            }
        }
    }
}
