using RalsaFen.Localization;
using System;
using System.Collections.Generic;

namespace RalsaFen.Maps
{
    /// <summary>
    /// Represents an overworld tile
    /// </summary>
    public readonly struct OverworldInfo
    {
        /// <summary>
        /// Gets the flags to identify how this overworld tile type should be treated
        /// </summary>
        public readonly OverworldFlags Flags;
        
        /// <summary>
        /// Gets the level index for <see cref="OverworldFlags.Level" /> or <see cref="OverworldFlags.Cleared" />
        /// </summary>
        public readonly int LevelIndex;
        
        /// <summary>
        /// Gets if this tile is to not replace default tiles, only setting a path value
        /// </summary>
        public readonly bool DoNotClear;

        /// <summary>
        /// Gets if this tile is to be removed after a clear is performed for <see cref="OverworldFlags.Level" />
        /// </summary>
        public readonly bool RemoveOnClear;

        /// <summary>
        /// Gets if this tile can be skipped through without any required input on walking onto it
        /// </summary>
        public readonly bool Skippable;

        /// <summary>
        /// Creates a new overworld tile type
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="levelIndex"></param>
        public OverworldInfo(OverworldFlags flags, int levelIndex, bool doNotClear = false, bool removeOnClear = false, bool skippable = false)
        {
            Flags = flags;
            LevelIndex = levelIndex;
            DoNotClear = doNotClear;
            RemoveOnClear = removeOnClear;
            Skippable = skippable;
        }

        /// <summary>
        /// Override ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Overworld(" + this.Flags + ", " + this.LevelIndex + ")";
        }
        
        /// <summary>
        /// Gets if this has overworld data
        /// </summary>
        public bool HasFlags
        {
            get { return this.Flags != OverworldFlags.None; }
        }

        /// <summary>
        /// Gets if this overworld tile behaves as a road
        /// </summary>
        public bool IsRoad
        {
            // Uses a mask test, so tiles with other flags as well still count as roads.
            get { return (this.Flags & OverworldFlags.Road) == OverworldFlags.Road; }
        }
        
        /// <summary>
        /// Gets if this overworld tile behaves as a stop
        /// </summary>
        public bool IsStop
        {
            get { return (this.Flags & OverworldFlags.Stop) == OverworldFlags.Stop; }
        }
        
        /// <summary>
        /// Gets if this overworld tile behaves as a level/entrance
        /// </summary>
        public bool IsLevel
        {
            get { return (this.Flags & OverworldFlags.Level) == OverworldFlags.Level; }
        }

        /// <summary>
        /// Gets if this overworld tile behaves as a clear level icon
        /// </summary>
        public bool IsCleared
        {
            get { return (this.Flags & OverworldFlags.Cleared) == OverworldFlags.Cleared; }
        }

        /// <summary>
        /// Gets if this overworld tile behaves as a road tile (same as <see cref="IsRoad" />)
        /// </summary>
        public bool IsTraversable
        {
            // A stop or level tile is only traversable if it also carries the road flag.
            get { return this.IsRoad; }
        }
        
        /// <summary>
        /// Absent, non-bool and false values all give None, so only an explicit true sets the flag.
        /// </summary>
        private static OverworldFlags GetJsonFlags(TiledTileEntry entry, string name, OverworldFlags flags)
        {
            var value = entry.Props.Get(name, true);
            if (value.IsBool)
            {
                return (bool)value ? flags : OverworldFlags.None;
            }
            
            return OverworldFlags.None;
        }
        
        /// <summary>
        /// Initializes overworld data for the tiles of a tileset that is not an object tileset
        /// </summary>
        /// <param name="tileProps">The tiles list for the tileset</param>
        public static void GetTilesetOverworld(Tileset tileset, JVal json, List<TiledTileEntry> tileProps)
        {
            // Override default overworld stuff
            if (!tileset.IsObjectTileset)
            {
                foreach (var entry in tileProps)
                {
                    // Level tile indices
                    int? level = null;
                    var levelProp = entry.Props.Get("level", true);
                    if (levelProp.IsNumber)
                    {
                        // Any number counts, including 0; only a numeric "level" marks the tile as
                        // a level.
                        level = (int)levelProp;
                    }
                    
                    // Behavior flags
                    bool doNotClear = false;
                    var doNotClearProp = entry.Props.Get("doNotClear", true);
                    if (doNotClearProp.IsBool)
                    {
                        doNotClear = (bool)doNotClearProp;
                    }
                    bool removeOnClear = false;
                    var clearRemoveProp = entry.Props.Get("clearRemove", true);
                    if (clearRemoveProp.IsBool)
                    {
                        removeOnClear = (bool)clearRemoveProp;
                    }
                    bool skippable = false;
                    var skippableProp = entry.Props.Get("skippable", true);
                    if (skippableProp.IsBool)
                    {
                        skippable = (bool)skippableProp;
                    }
                    
                    // Resolve flags
                    var flags = OverworldFlags.None;
                    flags |= GetJsonFlags(entry, "road", OverworldFlags.Road);
                    flags |= GetJsonFlags(entry, "stop", OverworldFlags.Stop);
                    flags |= level != null ? OverworldFlags.Level : OverworldFlags.None;
                    flags |= GetJsonFlags(entry, "clearedLevel", OverworldFlags.Cleared);
                    // Tiles with no flags keep their existing overworld data, so doNotClear and
                    // the other options have no effect without a flag.
                    if (flags != OverworldFlags.None)
                    {
                        // Level index 0 is stored when no level was given, so LevelIndex only
                        // matters when IsLevel is true.
                        tileset[entry.ID].Overworld = new OverworldInfo(flags, level ?? 0, doNotClear, removeOnClear, skippable);
                    }
                }
            }
        }
    }
}
