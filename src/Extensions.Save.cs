/*
 * Extension methods that write savable objects, Points and RNG state to a BinJsonWriter. Unkeyed
 * overloads write a bare value, and keyed overloads write the key first. Each public keyed
 * overload rejects a null key, so a null key reaches _Write only from the unkeyed overloads, where
 * it selects an unnamed array or object.
 */
using System;

namespace RalsaFen
{
    public static class BinJsonWriterExtensions
    {
        /// <summary>
        /// A missing savable is written as null, so the value is still present in the output.
        /// </summary>
        public static void SaveNullable(this ISavable savable, BinJsonWriter writer)
        {
            if (writer == null) throw new ArgumentNullException(nameof(writer));
            if (savable == null) writer.WriteNull();
            else savable.Save(writer);
        }

        public static void SaveNullable(this ISavable savable, BinJsonWriter writer, string key)
        {
            if (writer == null) throw new ArgumentNullException(nameof(writer));
            if (key == null) throw new ArgumentNullException(nameof(key));

            writer.WriteKey(key);
            if (savable == null) writer.WriteNull();
            else savable.Save(writer);
        }

        /// <summary>
        /// Unlike SaveNullable, this calls Save directly, so savable must not be null.
        /// </summary>
        public static void Save(this ISavable savable, BinJsonWriter writer, string key)
        {
            if (writer == null) throw new ArgumentNullException(nameof(writer));
            if (key == null) throw new ArgumentNullException(nameof(key));

            writer.WriteKey(key);
            savable.Save(writer);
        }

        public static void Write(this BinJsonWriter writer, Franca.Point value)
        {
            _Write(writer, null, value);
        }

        public static void Write(this BinJsonWriter writer, string key, Franca.Point value)
        {
            _Write(writer, key ?? throw new ArgumentNullException(nameof(key)), value);
        }
        /// <summary>
        /// A point is written as a two-element array, X then Y: (3, 5) becomes [3, 5].
        /// </summary>
        private static void _Write(this BinJsonWriter writer, string key, Franca.Point value)
        {
            using (key != null ? writer.OpenArray(key) : writer.OpenArray())
            {
                writer.Write(value.X);
                writer.Write(value.Y);
            }
        }

        public static void Write(this BinJsonWriter writer, Franca.RNG value)
        {
            _Write(writer, null, value);
        }
        
        public static void Write(this BinJsonWriter writer, string key, Franca.RNG value)
        {
            _Write(writer, key ?? throw new ArgumentNullException(nameof(key)), value);
        }
        /// <summary>
        /// Writes the generator's seed and its four current state values under Seed, X, Y, Z and W,
        /// capturing where it is in its sequence and not just how it started.
        /// </summary>
        private static void _Write(this BinJsonWriter writer, string key, Franca.RNG value)
        {
            using (key != null ? writer.OpenObject(key) : writer.OpenObject())
            {
                value.GetInternalState(out int seed, out int lastX, out int lastY, out int lastZ, out int lastW);
                writer.Write("Seed", seed);
                writer.Write("X", lastX);
                writer.Write("Y", lastY);
                writer.Write("Z", lastZ);
                writer.Write("W", lastW);
            }
        }
    }
}
