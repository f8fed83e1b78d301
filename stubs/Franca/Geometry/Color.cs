// Stand-in for the Franca engine's Color (written from its callers).
using System;
using System.Globalization;

namespace Franca
{
    /// <summary>An 8-bit RGBA colour. Packed is R | G &lt;&lt; 8 | B &lt;&lt; 16 | A &lt;&lt; 24.</summary>
    public struct Color : IEquatable<Color>
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public static readonly Color White = new Color(255, 255, 255);
        public static readonly Color Black = new Color(0, 0, 0);
        public static readonly Color Transparent = new Color(0, 0, 0, 0);
        public static readonly Color TransparentBlack = new Color(0, 0, 0, 0);
        public static readonly Color Red = new Color(255, 0, 0);
        public static readonly Color Yellow = new Color(255, 255, 0);
        public static readonly Color CornflowerBlue = new Color(100, 149, 237);

        public Color(int r, int g, int b, int a = 255)
        {
            this.R = (byte)r;
            this.G = (byte)g;
            this.B = (byte)b;
            this.A = (byte)a;
        }

        /// <summary>From a 32-bit value: 0xAARRGGBB when argb is true, else the Packed layout.</summary>
        public Color(uint value, bool argb)
        {
            if (argb)
            {
                this.A = (byte)(value >> 24);
                this.R = (byte)(value >> 16);
                this.G = (byte)(value >> 8);
                this.B = (byte)value;
            }
            else
            {
                this.R = (byte)value;
                this.G = (byte)(value >> 8);
                this.B = (byte)(value >> 16);
                this.A = (byte)(value >> 24);
            }
        }

        public Color(int value, bool argb) : this(unchecked((uint)value), argb)
        {
        }

        public int Packed => this.R | (this.G << 8) | (this.B << 16) | (this.A << 24);

        /// <summary>Reads "RRGGBB" or "RRGGBBAA", with or without a leading '#'.</summary>
        public static Color FromHex(string hex)
        {
            string h = hex.StartsWith("#") ? hex.Substring(1) : hex;
            if (h.Length != 6 && h.Length != 8)
            {
                throw new FormatException("Invalid hex colour '" + hex + "'");
            }
            uint v = uint.Parse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (h.Length == 6)
            {
                return new Color((int)(v >> 16) & 0xff, (int)(v >> 8) & 0xff, (int)v & 0xff);
            }
            return new Color((int)(v >> 24), (int)(v >> 16) & 0xff, (int)(v >> 8) & 0xff, (int)v & 0xff);
        }

        /// <summary>Scales every channel, alpha included.</summary>
        public static Color operator *(Color c, double s)
        {
            return new Color(Scale(c.R, s), Scale(c.G, s), Scale(c.B, s), Scale(c.A, s));
        }

        private static int Scale(byte v, double s)
        {
            return (int)Math.Round(Math.Clamp(v * s, 0, 255));
        }

        public static bool operator ==(Color a, Color b) => a.Packed == b.Packed;
        public static bool operator !=(Color a, Color b) => a.Packed != b.Packed;

        public bool Equals(Color other) => this == other;
        public override bool Equals(object obj) => obj is Color c && this == c;
        public override int GetHashCode() => this.Packed;
        public override string ToString() => "{R:" + this.R + " G:" + this.G + " B:" + this.B + " A:" + this.A + "}";
    }
}
