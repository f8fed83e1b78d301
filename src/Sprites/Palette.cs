using System;
using System.Collections.Generic;
using Franca;
using Franca.Png;

namespace RalsaFen.Sprites
{
    /// <summary>
    /// Result of looking a palette up by name.
    /// </summary>
    public enum RegisterResult
    {
        Exists,
        NotFound,
    }

    /// <summary>
    /// A palette: one row of 16 colours in the shared palette texture, named by its row index.
    /// Indexed sprites store a slot (0 to 15) per pixel and are drawn with the palette's
    /// <see cref="ToColor"/>, which carries the row to the palette shader. A static registry keeps
    /// every palette (row 0 is the default), their names, and the global colour table that
    /// palettes.json numbers its colours by.
    /// </summary>
    public struct Palette : IEquatable<Palette>
    {
        private const int SlotCount = 16;

        private static readonly List<PaletteColors> palettes = new List<PaletteColors> { new PaletteColors(new Color[SlotCount], false) };
        private static readonly List<string> names = new List<string> { null };
        private static readonly Dictionary<string, int> byName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private static Color[] colors = new Color[0];
        private static Texture texture;

        public Palette(int index)
        {
            this.Index = index;
        }

        /// <summary>The palette's row in the palette texture.</summary>
        public int Index { get; }

        public static Palette DefaultPalette => new Palette(0);

        /// <summary>The draw colour of the default palette.</summary>
        public static Color DefaultColor => DefaultPalette.ToColor();

        /// <summary>True when palettes changed since the palette texture was last built.</summary>
        public static bool IsDirty { get; private set; } = true;

        /// <summary>The palette texture: 16 pixels wide, one row per palette.</summary>
        public static Texture Texture
        {
            get
            {
                UpdatePaletteTexture();
                return texture;
            }
        }

        /// <summary>
        /// The colour sprites are drawn with to use this palette: red and green carry the row (low
        /// and high byte), alpha the opacity.
        /// </summary>
        public Color ToColor(double alpha = 1)
        {
            return new Color(this.Index & 0xff, (this.Index >> 8) & 0xff, 0, (int)Math.Round(Math.Clamp(alpha, 0, 1) * 255));
        }

        /// <summary>
        /// Adds a palette of the colours, or replaces the one at index (0 or more), or the one
        /// already registered under the name; the name then refers to it.
        /// </summary>
        public static Palette RegisterPalette(PaletteColors colors, int index = -1, string name = null)
        {
            if (name != null && byName.TryGetValue(name, out int named))
                index = named;
            var copy = new PaletteColors(colors.ToArray(), false);
            if (index < 0)
            {
                index = palettes.Count;
                palettes.Add(copy);
                names.Add(null);
            }
            else
            {
                while (palettes.Count <= index)
                {
                    palettes.Add(new PaletteColors(new Color[SlotCount], false));
                    names.Add(null);
                }
                palettes[index] = copy;
            }
            if (name != null)
            {
                byName[name] = index;
                names[index] = name;
            }
            IsDirty = true;
            return new Palette(index);
        }

        /// <summary>The palette registered under the name, or the default palette if there is none.</summary>
        public static Palette GetPalette(string name)
        {
            return name != null && byName.TryGetValue(name, out int index) ? new Palette(index) : DefaultPalette;
        }

        public static RegisterResult TryGetPalette(string name, out Palette palette)
        {
            if (name != null && byName.TryGetValue(name, out int index))
            {
                palette = new Palette(index);
                return RegisterResult.Exists;
            }
            palette = DefaultPalette;
            return RegisterResult.NotFound;
        }

        /// <summary>
        /// The palette registered under the name; otherwise the name is read as colours separated
        /// by commas or spaces (numbers of the colour table or hex), registered under it. A name
        /// that is neither gives the default palette.
        /// </summary>
        public static Palette GetOrCreatePalette(string name)
        {
            if (TryGetPalette(name, out var palette) == RegisterResult.Exists)
                return palette;
            if (string.IsNullOrWhiteSpace(name))
                return DefaultPalette;
            var parts = name.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > SlotCount)
                return DefaultPalette;
            var list = new Color[SlotCount];
            for (int i = 0; i < parts.Length; i++)
            {
                if (!TryParseColor(parts[i], out list[i]))
                {
                    Console.WriteLine("Warning! Unknown palette '" + name + "'");
                    return DefaultPalette;
                }
            }
            return RegisterPalette(new PaletteColors(list, false), -1, name);
        }

        public static bool TryGetPaletteColors(Palette palette, out PaletteColors colors)
        {
            if (palette.Index >= 0 && palette.Index < palettes.Count)
            {
                colors = palettes[palette.Index];
                return true;
            }
            colors = default(PaletteColors);
            return false;
        }

        /// <summary>The names of the palettes starting with the prefix, in the order registered.</summary>
        public static string[] GetPaletteNamesStartingWith(string prefix)
        {
            var result = new List<string>();
            foreach (var name in names)
            {
                if (name != null && name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    result.Add(name);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Registers, once, a copy of the named palette whose slots in flashingIndices (all when
        /// null) are moved from the base palette's colours towards the named one's by strength (0
        /// keeps the base colour, 1 the flashing one). Returns the new palette's name.
        /// </summary>
        public static string MakeLowFlashingPal(string paletteName, int[] flashingIndices, Palette basePalette, double strength)
        {
            string name = paletteName + "-lowflash-" + basePalette.Index;
            if (byName.ContainsKey(name))
                return name;
            TryGetPaletteColors(GetPalette(paletteName), out var flashing);
            TryGetPaletteColors(basePalette, out var baseColors);
            var result = flashing.ToArray();
            for (int i = 0; i < SlotCount; i++)
            {
                if (flashingIndices != null && Array.IndexOf(flashingIndices, i) < 0)
                    continue;
                Color from = baseColors[i], to = flashing[i];
                result[i] = new Color(
                    Lerp(from.R, to.R, strength),
                    Lerp(from.G, to.G, strength),
                    Lerp(from.B, to.B, strength),
                    Lerp(from.A, to.A, strength));
            }
            RegisterPalette(new PaletteColors(result, false), -1, name);
            return name;
        }

        /// <summary>Sets the global colour table.</summary>
        public static void SetColors(Color[] table)
        {
            colors = (Color[])table.Clone();
        }

        /// <summary>A colour of the global table; transparent when out of range.</summary>
        public static Color GetColor(int index)
        {
            return index >= 0 && index < colors.Length ? colors[index] : Color.Transparent;
        }

        /// <summary>A colour given as a number of the global table or as hex; the fallback otherwise.</summary>
        public static Color GetColor(string value, Color fallback)
        {
            return TryParseColor(value, out var color) ? color : fallback;
        }

        public static Color GetRandomColor(RNG random)
        {
            return colors.Length > 0 ? colors[random.Next(colors.Length)] : Color.Black;
        }

        /// <summary>Builds the palette texture again if palettes changed.</summary>
        public static void UpdatePaletteTexture()
        {
            if (!IsDirty && texture != null)
                return;
            var data = new CanvasPixelData(SlotCount, palettes.Count);
            for (int row = 0; row < palettes.Count; row++)
            {
                for (int slot = 0; slot < SlotCount; slot++)
                {
                    var c = palettes[row][slot];
                    data[slot, row, 0] = c.R;
                    data[slot, row, 1] = c.G;
                    data[slot, row, 2] = c.B;
                    data[slot, row, 3] = c.A;
                }
            }
            texture?.Dispose();
            texture = new Texture(data, false, false);
            IsDirty = false;
        }

        /// <summary>
        /// The pixels of an indexed image for the palette shader, with its palette registered as
        /// palettes of 16 colours each (resultingPalettes, in order). A pixel's red is its slot
        /// (index mod 16) and its alpha the opacity of its palette colour.
        /// </summary>
        public static CanvasPixelData GetTextureData(PngData data, out Palette[] resultingPalettes)
        {
            if (data.Format != PngDataFormat._8BitIndices_Includes_Opacity)
                data = data.ConvertTo8BitIndices();
            var source = data.Palette;
            int count = Math.Max(1, (source.Length + SlotCount - 1) / SlotCount);
            resultingPalettes = new Palette[count];
            for (int p = 0; p < count; p++)
            {
                var list = new Color[SlotCount];
                for (int slot = 0; slot < SlotCount && p * SlotCount + slot < source.Length; slot++)
                    list[slot] = source[p * SlotCount + slot];
                resultingPalettes[p] = RegisterPalette(new PaletteColors(list, false));
            }
            var pixels = new CanvasPixelData(data.Width, data.Height);
            for (int y = 0; y < data.Height; y++)
            {
                for (int x = 0; x < data.Width; x++)
                {
                    int index = data.Data[y * data.Width + x];
                    pixels[x, y, 0] = (byte)(index % SlotCount);
                    pixels[x, y, 3] = index < source.Length ? source[index].A : (byte)0;
                }
            }
            return pixels;
        }

        private static bool TryParseColor(string value, out Color color)
        {
            color = default(Color);
            if (string.IsNullOrWhiteSpace(value))
                return false;
            if (int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int index))
            {
                if (index < 0 || index >= colors.Length)
                    return false;
                color = colors[index];
                return true;
            }
            try
            {
                color = Color.FromHex(value);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static int Lerp(byte from, byte to, double amount)
        {
            return (int)Math.Round(from + (to - from) * amount);
        }

        public bool Equals(Palette other) => this.Index == other.Index;

        public override bool Equals(object obj) => obj is Palette other && this.Equals(other);

        public override int GetHashCode() => this.Index;

        public static bool operator ==(Palette a, Palette b) => a.Index == b.Index;

        public static bool operator !=(Palette a, Palette b) => a.Index != b.Index;

        /// <summary>The 16 colours of a palette; missing colours are transparent.</summary>
        public struct PaletteColors : IEquatable<PaletteColors>
        {
            private readonly Color[] colors;

            public PaletteColors(params Color[] colors)
                : this(colors, true)
            {
            }

            /// <summary>The first 16 colours; without copy an array of exactly 16 is kept as it is.</summary>
            public PaletteColors(Color[] colors, bool copy)
            {
                if (!copy && colors.Length == SlotCount)
                {
                    this.colors = colors;
                }
                else
                {
                    this.colors = new Color[SlotCount];
                    Array.Copy(colors, this.colors, Math.Min(SlotCount, colors.Length));
                }
            }

            public Color this[int index] => this.colors == null ? default(Color) : this.colors[index];

            public Color C0 => this[0];

            public Color C1 => this[1];

            public Color C2 => this[2];

            public Color C3 => this[3];

            public Color C4 => this[4];

            public Color C5 => this[5];

            /// <summary>
            /// Colours saved by <see cref="Save"/>: an array of packed colours. Anything else, or
            /// an empty array, gives the default (empty) colours.
            /// </summary>
            public PaletteColors Load(JVal json)
            {
                if (!json.IsArray || json.Count == 0)
                    return default(PaletteColors);
                var list = new Color[SlotCount];
                for (int i = 0; i < SlotCount && i < json.Count; i++)
                    list[i] = new Color((int)json[i], false);
                return new PaletteColors(list, false);
            }

            public void Save(BinJsonWriter writer, string key)
            {
                var packed = new int[SlotCount];
                for (int i = 0; i < SlotCount; i++)
                    packed[i] = this[i].Packed;
                writer.Write(key, packed);
            }

            internal Color[] ToArray()
            {
                var copy = new Color[SlotCount];
                if (this.colors != null)
                    Array.Copy(this.colors, copy, SlotCount);
                return copy;
            }

            public bool Equals(PaletteColors other)
            {
                for (int i = 0; i < SlotCount; i++)
                {
                    if (this[i] != other[i])
                        return false;
                }
                return (this.colors == null) == (other.colors == null);
            }

            public override bool Equals(object obj) => obj is PaletteColors other && this.Equals(other);

            public override int GetHashCode() => this[0].Packed ^ this[1].Packed * 31 ^ this[2].Packed * 961;

            public static bool operator ==(PaletteColors a, PaletteColors b) => a.Equals(b);

            public static bool operator !=(PaletteColors a, PaletteColors b) => !a.Equals(b);
        }
    }
}
