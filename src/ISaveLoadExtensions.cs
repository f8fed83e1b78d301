/*
 * Reads typed values out of JVal save data through extension methods, falling back to a
 * caller-supplied default when a key's value has the wrong kind. The scalar getters throw
 * SaveCorruptionException only when the parent itself is not an object. The collection getters
 * throw only when the flags ask for it. GetRNG builds on GetInt to rebuild a generator from a
 * sub-object, so a partly written entry still loads.
 */
using Franca;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaFen
{
    public static class ISaveLoadExtensions
    {
        /// <summary>
        /// Returns defaultValue unless the value at key is a string, then hands that string, the
        /// default and ignoreCase to StringCache.FromStringCached to produce the enum value.
        /// </summary>
        public static T GetEnum<T>(this JVal json, string key, T defaultValue, bool ignoreCase)
            where T : struct, Enum
        {
            // A non-object parent counts as corruption rather than a missing value, so it throws
            // instead of returning the default; every scalar getter here makes the same check
            // first.
            if (!json.IsObject)
            {
                throw new SaveCorruptionException($"Parent of '{key}' must be an object");
            }

            if (!json[key].IsString)
            {
                return defaultValue;
            }

            return StringCache.FromStringCached((string)json[key], defaultValue, ignoreCase);
        }

        /// <summary>
        /// Only values reporting IsInt are returned; a string such as "5" or any other kind yields
        /// defaultValue, with 0 as the default.
        /// </summary>
        public static int GetInt(this JVal json, string key, int defaultValue = 0)
        {
            if (!json.IsObject)
            {
                throw new SaveCorruptionException($"Parent of '{key}' must be an object");
            }

            if (!json[key].IsInt)
            {
                return defaultValue;
            }

            return (int)json[key];
        }

        /// <summary>
        /// Like GetInt but gated on IsLong, so whether a small number qualifies depends on how JVal
        /// classifies it.
        /// </summary>
        public static long GetLong(this JVal json, string key, long defaultValue = 0)
        {
            if (!json.IsObject)
            {
                throw new SaveCorruptionException($"Parent of '{key}' must be an object");
            }

            if (!json[key].IsLong)
            {
                return defaultValue;
            }

            return (long)json[key];
        }

        /// <summary>
        /// Gated on IsNumber rather than an exact numeric kind, then cast to double.
        /// </summary>
        public static double GetDouble(this JVal json, string key, double defaultValue = 0)
        {
            if (!json.IsObject)
            {
                throw new SaveCorruptionException($"Parent of '{key}' must be an object");
            }

            if (!json[key].IsNumber)
            {
                return defaultValue;
            }

            return (double)json[key];
        }

        public static bool GetBool(this JVal json, string key, bool defaultValue = false)
        {
            if (!json.IsObject)
            {
                throw new SaveCorruptionException($"Parent of '{key}' must be an object");
            }

            if (!json[key].IsBool)
            {
                return defaultValue;
            }

            return (bool)json[key];
        }

        /// <summary>
        /// The default is null, so callers must handle a null result when the key holds no string.
        /// </summary>
        public static string GetString(this JVal json, string key, string defaultValue = null)
        {
            if (!json.IsObject)
            {
                throw new SaveCorruptionException($"Parent of '{key}' must be an object");
            }

            if (!json[key].IsString)
            {
                return defaultValue;
            }

            return (string)json[key];
        }

        /// <summary>
        /// Unlike the scalar getters, this does not check that json is an object before indexing.
        /// The two flags separate a null value from some other wrong kind: by default null gives an
        /// empty sequence, while a non-array throws.
        /// </summary>
        public static IEnumerable<string> GetStrings(this JVal json, string key, bool throwIfNull = false, bool throwIfNotArray = true)
        {
            switch (json[key].TypeCode)
            {
                case JType.Null:
                    if (throwIfNull)
                    {
                        throw new SaveCorruptionException($"'{key}' must be an array");
                    }
                    return Enumerable.Empty<string>();
                case JType.Array:
                    // Non-string elements are dropped rather than rejected, and since Where/Select
                    // are deferred the filter runs only when the caller enumerates; e.g. ["a", 3,
                    // "b"] yields "a", "b".
                    return json[key].ArrayValues.Where(v => v.IsString).Select(v => (string)v);
                default:
                    if (throwIfNotArray)
                    {
                        throw new SaveCorruptionException($"'{key}' must be an array");
                    }
                    return Enumerable.Empty<string>();
            }
        }

        public static IEnumerable<int> GetInts(this JVal json, string key, bool throwIfNull = false, bool throwIfNotArray = true)
        {
            switch (json[key].TypeCode)
            {
                case JType.Null:
                    if (throwIfNull)
                    {
                        throw new SaveCorruptionException($"'{key}' must be an array");
                    }
                    return Enumerable.Empty<int>();
                case JType.Array:
                    // Elements not reporting IsInt are skipped, so [1, 2.5, 3] yields 1, 3 if the
                    // middle value is not classified as an int.
                    return json[key].ArrayValues.Where(v => v.IsInt).Select(v => (int)v);
                default:
                    if (throwIfNotArray)
                    {
                        throw new SaveCorruptionException($"'{key}' must be an array");
                    }
                    return Enumerable.Empty<int>();
            }
        }

        /// <summary>
        /// Both flags are required here, unlike the other collection getters where they default.
        /// </summary>
        public static IEnumerable<Point> GetPoints(this JVal json, string key, bool throwIfNull, bool throwIfNotArray)
        {
            switch (json[key].TypeCode)
            {
                case JType.Null:
                    if (throwIfNull)
                    {
                        throw new SaveCorruptionException($"'{key}' must be an array");
                    }
                    return Enumerable.Empty<Point>();
                case JType.Array:
                    // Each inner array becomes a Point, and missing coordinates become 0:
                    // [[4,7],[9],[]] gives (4,7), (9,0), (0,0). Elements that are not arrays are
                    // skipped.
                    return json[key].ArrayValues.Where(v => v.IsArray).Select(v => new Point(
                        v.Count >= 1 ? (int)v[0] : 0,
                        v.Count >= 2 ? (int)v[1] : 0));
                default:
                    if (throwIfNotArray)
                    {
                        throw new SaveCorruptionException($"'{key}' must be an array");
                    }
                    return Enumerable.Empty<Point>();
            }
        }

        /// <summary>
        /// Same null/wrong-kind rules as the array getters, but the value must be an object whose
        /// entries map names to two-element coordinate arrays.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, Point>> GetPointPairs(this JVal json, string key, bool throwIfNull = false, bool throwIfNotObject = true)
        {
            switch (json[key].TypeCode)
            {
                case JType.Null:
                    if (throwIfNull)
                    {
                        throw new SaveCorruptionException($"'{key}' must be an object");
                    }
                    return Enumerable.Empty<KeyValuePair<string, Point>>();
                case JType.Object:
                    // Entries whose value is not an array are skipped; coordinates pad with 0 as
                    // in GetPoints, so {"a":[1]} gives ("a", (1,0)).
                    return json[key].Pairs.Where(v => v.Value.IsArray)
                        .Select(v => new KeyValuePair<string, Point>(v.Key, new Point(
                            v.Value.Count >= 1 ? (int)v.Value[0] : 0,
                            v.Value.Count >= 2 ? (int)v.Value[1] : 0)));
                default:
                    if (throwIfNotObject)
                    {
                        throw new SaveCorruptionException($"'{key}' must be an object");
                    }
                    return Enumerable.Empty<KeyValuePair<string, Point>>();
            }
        }

        public static IEnumerable<KeyValuePair<string, InputDirection>> GetInputDirectionPairs(this JVal json, string key, bool throwIfNull = false, bool throwIfNotObject = true)
        {
            switch (json[key].TypeCode)
            {
                case JType.Null:
                    if (throwIfNull)
                    {
                        throw new SaveCorruptionException($"'{key}' must be an object");
                    }
                    return Enumerable.Empty<KeyValuePair<string, InputDirection>>();
                case JType.Object:
                    // Only string-valued entries are kept; each is parsed case-insensitively with
                    // InputDirection.None as the fallback.
                    return json[key].Pairs.Where(v => v.Value.IsString)
                        .Select(v => new KeyValuePair<string, InputDirection>(
                            v.Key, StringCache.FromStringCached((string)v.Value, InputDirection.None, true)));
                default:
                    if (throwIfNotObject)
                    {
                        throw new SaveCorruptionException($"'{key}' must be an object");
                    }
                    return Enumerable.Empty<KeyValuePair<string, InputDirection>>();
            }
        }

        /// <summary>
        /// Rebuilds an RNG from a sub-object holding Seed, X, Y, Z and W. If that value is not an
        /// object, defaultValue is returned as is, which may be null.
        /// </summary>
        public static RNG GetRNG(this JVal json, string key, RNG defaultValue)
        {
            if (!json.IsObject)
            {
                throw new SaveCorruptionException($"Parent of '{key}' must be an object");
            }

            if (!json[key].IsObject)
            {
                return defaultValue;
            }

            int seed, x, y, z, w;

            // Each field that is absent falls back first to defaultValue's state, or to these
            // fixed values when no default exists; seed and x share the same starting value in
            // that case.
            if (defaultValue == null)
            {
                seed = x = 1234567891;
                y = 1623606227;
                z = 1746532126;
                w = 1357923565;
            }
            else
            {
                defaultValue.GetInternalState(out seed, out x, out y, out z, out w);
            }

            JVal sub = json[key];

            // Fields are read independently, so {"Seed":5} with a null default gives seed 5 and
            // the fixed x, y, z and w. A sub-object missing all five fields yields an RNG equal in
            // state to the default.
            seed = sub.GetInt("Seed", seed);
            x = sub.GetInt("X", x);
            y = sub.GetInt("Y", y);
            z = sub.GetInt("Z", z);
            w = sub.GetInt("W", w);

            // A new RNG is always built here, even when every field came from defaultValue.
            return new RNG(seed, x, y, z, w);
        }
    }
}
