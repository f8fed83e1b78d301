/*
 * Reads map editor property JSON, which can come either as one object mapping names to values or
 * as an array of objects with "name" and "value" keys, and treats both shapes alike. The lookup
 * methods return single or prefixed values, GetTiledProperties flattens either shape into one
 * object, and GetTilesetTiles merges a tileset's tile data into TiledTileEntry values, running
 * tile properties through GetTiledProperties. Malformed tile entries are written to the console
 * and skipped instead of throwing.
 */
using Franca;
using System;
using System.Collections.Generic;

namespace RalsaFen.Maps
{
    public static class JsonValueExtensions
    {
        public static IEnumerable<KeyValuePair<string, JVal>> GetTiledPropertiesStartingWith(
            this JVal props, string startsWith)
        {
            // Unlike GetTiledProperty, a blank prefix throws; because this is an iterator, the
            // exception only appears when enumeration starts, not at the call.
            if (string.IsNullOrWhiteSpace(startsWith))
                throw new ArgumentException($"'{nameof(startsWith)}' cannot be null or whitespace.", nameof(startsWith));

            // Any JSON kind other than object or array yields nothing.
            if (props.IsObject || props.IsArray)
            {
                if (props.IsObject)
                {
                    foreach (var k in props.Keys)
                    {
                        if (k.StartsWith(startsWith))
                        {
                            yield return new KeyValuePair<string, JVal>(k, props.Get(k, true));
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < props.Count; i++)
                    {
                        JVal obj = props.Get(i, true);
                        // Array entries that are not objects or lack a string "name" are skipped.
                        if (obj.IsObject && obj.ContainsKey("name"))
                        {
                            if (obj["name"].IsString && ((string)obj["name"]).StartsWith(startsWith))
                            {
                                yield return new KeyValuePair<string, JVal>((string)obj["name"], obj["value"]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets a tiled property; this is an object containing "name" and "value".
        /// </summary>
        /// <param name="props"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static JVal GetTiledProperty(this JVal props, string name)
        {
            // An empty name or a props value that is neither object nor array gives JVal.Null
            // instead of an error.
            if (name.IsNullOrEmpty() || (!props.IsObject && !props.IsArray))
                return JVal.Null;
            if (props.IsObject)
            {
                return props.Get(name, true);
            }
            else
            {
                for (int i = 0; i < props.Count; i++)
                {
                    JVal obj = props.Get(i, true);
                    if (obj.IsObject && obj.ContainsKey("name"))
                    {
                        // The first matching entry wins; later entries with the same name are
                        // never reached.
                        if (obj["name"].IsString && obj["name"] == name)
                        {
                            return obj["value"];
                        }
                    }
                }
                return JVal.Null;
            }
        }

        public static JVal GetTiledProperties(this JVal props)
        {
            if (!props.IsObject && !props.IsArray) return JVal.Null;

            // Builds a new object, so adding keys to the result does not add them to the props
            // container passed in.
            JVal propsObj = JVal.NewObject();
            if (props.IsObject)
            {
                foreach (KeyValuePair<string, JVal> pair in props.Pairs)
                {
                    propsObj[pair.Key] = pair.Value;
                }
            }
            else
            {
                // It's an array of name/value pair objects instead of one object with all the props.
                for (int i = 0; i < props.Count; i++)
                {
                    JVal obj = props.Get(i, true);
                    // Entries without a "value" key are skipped here. With duplicate names the
                    // later entry overwrites the earlier one, so
                    // [{name:"a",value:1},{name:"a",value:2}] gives {a:2}, the opposite of
                    // GetTiledProperty, which returns 1.
                    if (obj.IsObject && obj.ContainsKey("name") && obj.ContainsKey("value"))
                    {
                        propsObj[(string)obj["name"]] = obj["value"];
                    }
                }
            }
            return propsObj;
        }

        /// <summary>
        /// Retrieves an array of <see cref="TiledTileEntry"/> entries for each tile
        /// in this tileset.
        /// </summary>
        /// <param name="tilesetFilename">The filename of the tileset. Used for debugging only.</param>
        /// <returns></returns>
        public static IEnumerable<TiledTileEntry> GetTilesetTiles(this JVal tileset, string tilesetFilename = null)
        {
            if (!tileset.IsObject) yield break;

            // The name is only used in the console messages below.
            if (tilesetFilename.IsNullOrEmpty() && tileset.ContainsKey("name") && tileset["name"].IsString)
                tilesetFilename = (string)tileset["name"];

            // && binds tighter than ||, so the object form applies when either "tileproperties" or
            // "tiles" is an object. If "tileproperties" is an object while "tiles" is an array,
            // the object form still wins and the array is ignored, since the object branch only
            // reads "tiles" when it is an object.
            bool isObject = tileset.ContainsKey("tileproperties") && tileset["tileproperties"].IsObject ||
                tileset.ContainsKey("tiles") && tileset["tiles"].IsObject;
            bool isArray = tileset.ContainsKey("tiles") && tileset["tiles"].IsArray;

            if (!isObject && !isArray)
                yield break;

            // Tilesets with a single "image" limit IDs to their tilecount: a tilecount of 64 keeps
            // IDs 0 to 63, and a missing tilecount gives 0, so no tile passes. Without an image
            // the upper limit is effectively removed.
            int count = tileset.Get("image", true).IsString ? (int)tileset.Get("tilecount", true).NullCoalesce(0.0) : int.MaxValue;

            if (isObject)
            {
                JVal tiles = tileset.Get("tiles", true);
                JVal tileprops = tileset.Get("tileproperties", true);
                // Merges the "tiles" and "tileproperties" objects by integer tile ID, so one tile
                // can draw data from both.
                Dictionary<int, JVal> allTiles = new Dictionary<int, JVal>();
                if (tiles.IsObject)
                {
                    foreach (KeyValuePair<string, JVal> entry in tiles.Pairs)
                    {
                        // Keys must parse as integers; a key such as "x" is reported and skipped.
                        if (!Calc.TryParseInt(entry.Key, out int tileId))
                        {
                            Console.WriteLine($"Error in tile in tileset '{tilesetFilename ?? "<unknown>"}': tile ID was not a valid integer");
                            continue;
                        }
                        if (!entry.Value.IsObject)
                        {
                            Console.WriteLine($"Error in tile in tileset '{tilesetFilename ?? "<unknown>"}' for tile {tileId}: tile entry was not an object");
                            continue;
                        }
                        // Copies the entry's pairs into a fresh object, so assigning "properties"
                        // later writes into this copy and not into the tileset JSON.
                        allTiles[tileId] = JVal.NewObject();
                        JVal cur = allTiles[tileId];
                        foreach (var pair in entry.Value.Pairs)
                        {
                            cur[pair.Key] = pair.Value;
                        }
                    }
                }
                if (tileprops.IsObject)
                {
                    foreach (KeyValuePair<string, JVal> entry in tileprops.Pairs)
                    {
                        if (!Calc.TryParseInt(entry.Key, out int tileId))
                        {
                            Console.WriteLine($"Error in tile properties in tileset '{tilesetFilename ?? "<unknown>"}': tile ID was not a valid integer");
                            continue;
                        }
                        if (!entry.Value.IsObject)
                        {
                            Console.WriteLine($"Error in tile properties in tileset '{tilesetFilename ?? "<unknown>"}' for tile {tileId}: tile entry was not an object");
                            continue;
                        }
                        // A tile that appears only in "tileproperties" still gets an entry.
                        if (!allTiles.ContainsKey(tileId))
                        {
                            allTiles[tileId] = JVal.NewObject();
                        }
                        JVal cur = allTiles[tileId];
                        // Replaces any "properties" copied from the "tiles" entry, so
                        // "tileproperties" takes precedence for the same ID.
                        cur["properties"] = entry.Value.GetTiledProperties();
                    }
                }
                // IDs outside 0 to count-1, including negative ones, are dropped without a
                // message.
                foreach (var pair in allTiles)
                {
                    if (pair.Key >= 0 && pair.Key < count)
                    {
                        // Object-form tiles always get an empty animation object; the type comes
                        // from "type", else "class", else null.
                        yield return new TiledTileEntry(pair.Key, (string)pair.Value.Get("image", true),
                            (int)pair.Value.Get("imagewidth", true).NullCoalesce(0.0),
                            (int)pair.Value.Get("imageheight", true).NullCoalesce(0.0),
                            pair.Value.Get("properties", true).NullCoalesceObject(),
                            JVal.NewObject(), (string)(pair.Value.Get("type", true).NullCoalesce(pair.Value.Get("class", true).NullCoalesce(JVal.Null))));
                    }
                }
            }
            else
            {
                // It's an array
                JVal tiles = tileset["tiles"];
                // Array form: each element carries its own "id".
                foreach (var obj in tiles.Values)
                {
                    if (!obj.Get("id", true).IsNumber)
                    {
                        Console.WriteLine($"Error in tile in tileset '{tilesetFilename ?? "<unknown>"}': tile ID was missing");
                        continue;
                    }
                    int tileId = (int)obj["id"];

                    // Out-of-range IDs are skipped silently, unlike a missing ID, which is logged.
                    if (!(tileId >= 0 && tileId < count))
                    {
                        continue;
                    }
                    // Here properties go through GetTiledProperties, so a tile's properties may be
                    // given in either the object or the array shape, and the "animation" value is
                    // passed on.
                    yield return new TiledTileEntry(tileId, (string)obj.Get("image", true),
                            (int)obj.Get("imagewidth", true).NullCoalesce(0.0),
                            (int)obj.Get("imageheight", true).NullCoalesce(0.0),
                            obj.Get("properties", true).GetTiledProperties().NullCoalesceObject(),
                            obj.Get("animation", true).NullCoalesceObject(),
                            (string)obj.Get("type", true).NullCoalesce(obj.Get("class", true).NullCoalesce(JVal.Null)));
                }
            }
        }
    }
}
