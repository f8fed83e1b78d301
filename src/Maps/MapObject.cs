/*
 * Value types read from maps: MapObject wraps one editor object or a bare sprite ID with a
 * position, MapTile turns a tile ID plus flip flags into drawing effects and a rotation, and
 * SpikeInfo turns a tile's "spikes" property into a direction and hands out shared damage sources
 * for it. When MapObject has JSON it reads its values from the JSON on each property access;
 * otherwise it uses the fields set by the gid constructor. GetTilesetSpikes writes into the
 * tileset's per-tile data, so it needs tile entries such as those GetTilesetTiles yields.
 */
using Franca;
using RalsaFen.Scenes;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace RalsaFen.Maps
{
    public readonly struct MapObject
    {
        // jVal is the parsed JSON data from Tiled; it may have other properties than what we read here.
        // For more information about the Tiled format, check out here: https://doc.mapeditor.org/en/stable/manual/using-tiled/
        public readonly JVal Json;
        
        /// <summary>
        /// The global ID of the sprite; 0 means no sprite.
        /// </summary>
        private readonly int gid;

        /// <summary>
        /// Used only when Json is null; with JSON present the X and Y properties read the JSON
        /// instead.
        /// </summary>
        private readonly int x, y;

        /// <summary>
        /// The type of the object, as specified in the map editor.
        /// </summary>
        private readonly string type;

        /// <summary>
        /// The type comes from "type", falling back to "class", and is trimmed and lowercased, so "
        /// Door " becomes "door". The numeric fields are set to zero only because every struct
        /// field must be assigned; their values come from the JSON.
        /// </summary>
        public MapObject(JVal json)
        {
            Json = json;
            gid = x = y = 0;
            if (Json.IsNull) type = null;
            else type = (Json.Get("type", true).NullCoalesce(Json.Get("class", true))).ToValueString(CultureInfo.InvariantCulture).Trim().ToLowerInvariant();
        }

        /// <summary>
        /// Bare form without JSON: Name returns an empty string and Type returns null.
        /// </summary>
        public MapObject(int gid, int x, int y)
        {
            this.gid = gid;
            this.x = x;
            this.y = y;
            Json = JVal.Null;
            type = null;
        }

        /// <summary>
        /// The bare form always reports a global ID, even when gid is 0; the JSON form reports one
        /// only when a "gid" key is present.
        /// </summary>
        public bool HasGlobalID => Json.IsNull || Json.ContainsKey("gid");

        /// <summary>
        /// Each access reads the JSON again; nothing is cached.
        /// </summary>
        public int GlobalID => Json.IsNull ? gid : (int)(long)JValLegacyExtensions.Get(Json, "gid", true);
        public int X => Json.IsNull ? x : (int)JValLegacyExtensions.Get(Json, "x", true);
        public int Y => Json.IsNull ? y : (int)JValLegacyExtensions.Get(Json, "y", true);
        public string Name => Json.IsNull ? String.Empty : JValLegacyExtensions.Get(Json, "name", true).ToValueString(CultureInfo.InvariantCulture);

        public string Type => type;
    }

    /// <summary>
    /// A logical tile as used in the game's tile layers.
    /// </summary>
    public readonly struct MapTile
    {
        // The following values directly correspond to Tiled's format; see here for more information:
        // https://doc.mapeditor.org/en/stable/reference/tmx-map-format/
        public readonly TileID ID;
        public readonly SpriteEffects Effects;
        /// <summary>
        /// Radians; set to a quarter turn whenever the diagonal bit is present.
        /// </summary>
        public readonly float Rotation;

        /// <summary>
        /// Flag bits as tested below: 4 is a horizontal flip, 2 a vertical flip and 1 a diagonal
        /// flip.
        /// </summary>
        private const int FlippedHorizontally = 4;
        private const int FlippedVertically = 2;

        public MapTile(TileID id, SpriteEffects effects, float rotation)
        {
            ID = id;
            Effects = effects;
            Rotation = rotation;
        }

        public MapTile(TileID id) : this(id, SpriteEffects.None, 0f)
        {
        }

        /// <summary>
        /// Both effects and rotation are decoded from the same flags value.
        /// </summary>
        public MapTile(TileID id, int flags) : this(id, FlagsToEffects(flags), FlagsToRotation(flags))
        {
        }

        public static SpriteEffects FlagsToEffects(int flags)
        {
            // With the diagonal bit the flips are remapped, because a quarter-turn rotation is
            // also applied: flags 7 give FlipX, 5 give None, 3 give FlipX and FlipY, and 1 alone
            // gives FlipY.
            if ((flags & 1) == 1)
            { // Diagonal flip
                if ((flags & (FlippedHorizontally | FlippedVertically)) == (FlippedHorizontally | FlippedVertically))
                {
                    return SpriteEffects.FlipX;
                }
                else if ((flags & FlippedHorizontally) == FlippedHorizontally)
                {
                    return SpriteEffects.None;
                }
                else if ((flags & FlippedVertically) == FlippedVertically)
                {
                    return SpriteEffects.FlipX | SpriteEffects.FlipY;
                }
                else
                {
                    return SpriteEffects.FlipY;
                }
            }
            else
            {
                // Without the diagonal bit the flags map directly, so 6 gives FlipX and FlipY, and
                // 0 gives None.
                if ((flags & (FlippedHorizontally | FlippedVertically)) == (FlippedHorizontally | FlippedVertically))
                {
                    return SpriteEffects.FlipX | SpriteEffects.FlipY;
                }
                else if ((flags & FlippedHorizontally) == FlippedHorizontally)
                {
                    return SpriteEffects.FlipX;
                }
                else if ((flags & FlippedVertically) == FlippedVertically)
                {
                    return SpriteEffects.FlipY;
                }
                else
                {
                    return SpriteEffects.None;
                }
            }
        }

        public static float FlagsToRotation(int flags)
        {
            if ((flags & 1) == 1)
            {
                return (float)(Math.PI / 2);
            }

            return 0f;
        }

        public override string ToString() => IsBlank ? "Blank tile" : $"Tile {ID.ToStringInvariant()}";

        /// <summary>
        /// Blank means the combined ID is zero, which is tileset 0, tile 0.
        /// </summary>
        public bool IsBlank => ID.IsZero;
        public bool IsCoin => ID == Core.CoinTile;
    }

    public readonly struct SpikeInfo : IEquatable<SpikeInfo>
    {
        public readonly SpikeDirection Direction;

        public SpikeInfo(SpikeDirection direction)
        {
            Direction = direction;
        }

        public override string ToString()
        {
            return $"Spike(SpikeDirection.{Direction})";
        }

        public bool IsSpike => Direction != SpikeDirection.None;

        public static void GetTilesetSpikes(Tileset tileset, JVal json, List<TiledTileEntry> tileProps)
        {
            // This part only applies to image tilesets, since object tilesets have no concept of properties.
            if (!tileset.IsObjectTileset)
            {
                foreach (var tile in tileProps)
                {
                    // Only a string "spikes" property is read; any other value type leaves the
                    // tile's spike data unchanged.
                    JVal spikeProp = JValLegacyExtensions.Get(tile.Props, "spikes", true);
                    if (spikeProp.IsString)
                    {
                        string spikeDirStr = ((string)spikeProp).Trim().ToLowerInvariant();
                        SpikeDirection spikeDir = SpikeDirection.None;
                        // An unrecognised string leaves the direction at None; it is still stored,
                        // giving that tile a SpikeInfo for which IsSpike is false. Diagonal names
                        // combine two directions with bitwise OR.
                        switch (spikeDirStr)
                        {
                            case "up": spikeDir = SpikeDirection.Up; break;
                            case "down": spikeDir = SpikeDirection.Down; break;
                            case "left": spikeDir = SpikeDirection.Left; break;
                            case "right": spikeDir = SpikeDirection.Right; break;
                            case "upleft": spikeDir = SpikeDirection.Up | SpikeDirection.Left; break;
                            case "upright": spikeDir = SpikeDirection.Up | SpikeDirection.Right; break;
                            case "downleft": spikeDir = SpikeDirection.Left | SpikeDirection.Down; break;
                            case "downright": spikeDir = SpikeDirection.Down | SpikeDirection.Right; break;
                        }
                        tileset[tile.ID].Spikes = new SpikeInfo(spikeDir);
                    }
                }
            }
        }

        public sealed class SpikeDamageSource : Entities.IDamageSource
        {
            public SpikeInfo Info;

            public SpikeDamageSource(SpikeInfo info)
            {
                Info = info;
            }

            /// <summary>
            /// Hurts on contact but does not kill outright.
            /// </summary>
            public bool DamagesWhenTouched => true;

            public bool InstantDeath => false;
        }

        /// <summary>
        /// One shared source per distinct direction, keyed by SpikeInfo equality.
        /// </summary>
        private static Dictionary<SpikeInfo, SpikeDamageSource> damageSources = new Dictionary<SpikeInfo, SpikeDamageSource>();

        public static SpikeDamageSource GetDamageSource(SpikeInfo info)
        {
            // Non-spike values never get a damage source.
            if (!info.IsSpike)
                return null;
            if (!damageSources.TryGetValue(info, out SpikeDamageSource source))
            {
                // The first request for a direction creates and stores the source; later requests
                // return that same instance.
                damageSources[info] = source = new SpikeDamageSource(info);
            }
            return source;
        }

        /// <summary>
        /// Equality and hashing use only Direction, which is what makes the cache above return one
        /// source per direction.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj is SpikeInfo)
            {
                var other = (SpikeInfo)obj;
                return Direction == other.Direction;
            }
            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return -45862433 * -1521134295 + Direction.GetHashCode();
            }
        }

        public bool Equals(SpikeInfo other)
        {
            return Direction == other.Direction;
        }

        public static bool operator ==(SpikeInfo left, SpikeInfo right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(SpikeInfo left, SpikeInfo right)
        {
            return !(left == right);
        }
    }
}
