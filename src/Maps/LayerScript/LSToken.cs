/*
 * Describes one layer-script token and its source line. Also maps direction token types to unit
 * step vectors.
 */
using System;
using Franca;

namespace RalsaFen.Maps.LayerScript {
    /// <summary>
    /// Each constructor builds one kind of token: a bare type, a number, an identifier (also used
    /// for operators), or a string literal with its quoted source text. Fields that kind does not
    /// use stay NaN or null.
    /// </summary>
    public readonly struct LSToken {
        public readonly LSTokenType Type;
        public readonly int Line;

        public readonly float Value;
        public readonly string Ident;

        public readonly string StringLit;
        public readonly string OriginalString;

        public LSToken(LSTokenType type, int line) {
            Type = type;
            Line = line;
            Value = float.NaN;
            Ident = null;
            StringLit = OriginalString = null;
        }

        public LSToken(float value, int line) {
            Type = LSTokenType.Value;
            Line = line;
            Value = value;
            Ident = null;
            StringLit = OriginalString = null;
        }

        public LSToken(string value, int line) {
            Type = LSTokenType.Ident;
            Line = line;
            Value = float.NaN;
            Ident = value;
            StringLit = OriginalString = null;
        }

        public LSToken(string value, string original, int line) {
            Type = LSTokenType.StringLit;
            Line = line;
            Value = float.NaN;
            Ident = null;
            StringLit = value;
            OriginalString = original;
        }

        /// <summary>
        /// Shows the type name only, not the value.
        /// </summary>
        public override string ToString() {
            return Type.GetName<LSTokenType>();
        }

        public string TypeStr => Type.GetName<LSTokenType>();
    }

    public static class LSTokenTypeExtensions {
        /// <summary>
        /// Y grows downward, so Up is (0, -1). Left, and any type that is not a direction, fall to
        /// the default (-1, 0).
        /// </summary>
        public static Vector2 GetVector(this LSTokenType type) {
            switch (type) {
                default: return new Vector2(-1, 0);
                case LSTokenType.Right:       return new Vector2( 1,  0);
                case LSTokenType.Up:          return new Vector2( 0, -1);
                case LSTokenType.Down:        return new Vector2( 0,  1);
                case LSTokenType.UpLeft:      return new Vector2(-1, -1);
                case LSTokenType.UpRight:     return new Vector2( 1, -1);
                case LSTokenType.DownLeft:    return new Vector2(-1,  1);
                case LSTokenType.DownRight:   return new Vector2( 1,  1);
            }
        }
    }
}
