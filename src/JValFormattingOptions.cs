/*
 * Holds JSON output settings in which indentation gates the other options, plus older lookup
 * helpers for JVal. A zero indent means compact output, so MaxArrayValuesPerLine reads 0 and
 * ObjectOpenersOnNewLine reads false whatever was stored. The Get overloads return JVal.Null on a
 * miss when safe is true and throw otherwise.
 */
using System;
using System.Collections.Generic;
using Franca;

namespace RalsaFen
{
    public readonly struct JValFormattingOptions
    {
        readonly int maxArrayValuesPerLine;
        readonly bool objectOpenersOnNewLine;
        public readonly int IndentPerLevel;

        public bool Indent => IndentPerLevel > 0;
        public int MaxArrayValuesPerLine => Indent ? maxArrayValuesPerLine : 0;
        public bool ObjectOpenersOnNewLine => Indent && objectOpenersOnNewLine;

        public JValFormattingOptions(int indentPerLevel = 0, int maxArrayValuesPerLine = 0, bool objectOpenersOnNewLine = false)
        {
            // Negative indents clamp to 0, which turns indentation off.
            IndentPerLevel = Math.Max(0, indentPerLevel);
            this.maxArrayValuesPerLine = maxArrayValuesPerLine;
            this.objectOpenersOnNewLine = objectOpenersOnNewLine;
        }

        public static JValFormattingOptions Compressed => new JValFormattingOptions();
        /// <summary>
        /// Uses four spaces per level, an array value limit of 16, and object openers on the same
        /// line.
        /// </summary>
        public static JValFormattingOptions Pretty => new JValFormattingOptions(4, 16, false);
    }

    public static class JValLegacyExtensions
    {
        public static string ToStringInvariant(this JVal val) => val.ToValueString(System.Globalization.CultureInfo.InvariantCulture);

        public static JVal Get(this JVal val, string key, bool safe = true)
        {
            // A null key throws even in safe mode.
            if (key is null) throw new ArgumentNullException(nameof(key));
            
            if (val.IsObject)
            {
                if (val.TryGetValue(key, out var v)) return v;
                if (!safe) throw new KeyNotFoundException($"Key '{key}' not found in JVal.");
                return JVal.Null;
            }
            
            // Non-object values, including null, miss every key; unsafe mode reports a null value
            // with its own message.
            if (!safe) throw (val is { IsNull: true } ? new JsonIndexException($"Could not look up key '{key}' in null JVal.") : new JsonIndexException($"Could not look up key '{key}' in JVal."));
            return JVal.Null;
        }

        public static JVal Get(this JVal val, int index, bool safe = true)
        {
            if (val.IsArray)
            {
                // Valid indices run from 0 to Count - 1. For example, index 3 on a 3-element array
                // returns JVal.Null, or throws when unsafe.
                if (index >= 0 && index < val.Count) return val[index];
                if (!safe) throw new KeyNotFoundException($"Index '{index.ToStringInvariant()}' out of range in JVal.");
                return JVal.Null;
            }
            
            if (!safe) throw (val is { IsNull: true } ? new JsonIndexException($"Could not look up index '{index.ToStringInvariant()}' in null JVal.") : new JsonIndexException($"Could not look up index '{index.ToStringInvariant()}' in JVal."));
            return JVal.Null;
        }
    }
}
