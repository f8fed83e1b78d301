// Stand-in for the Franca engine's PixelFont (written from its callers; glyph measures come from the font's JSON).
using System.Collections.Generic;
using System.Text.Json;
using Franca.Gui;

namespace Franca
{
    /// <summary>
    /// A bitmap font: an image of glyphs and, beside it, a JSON file naming where each glyph is:
    /// <c>{"height": 12, "spacing": 1, "glyphs": {"A": {"x": 0, "y": 0, "w": 5, "h": 12}, ...}}</c>.
    /// A glyph advances by its width plus the spacing (default 1); lines are "height" apart.
    /// Characters the font lacks come from its fallback fonts, in the order added, else are
    /// measured as '?' (or nothing).
    /// </summary>
    public class PixelFont : IFont, IAsset
    {
        private readonly Dictionary<char, Rectangle> glyphs = new Dictionary<char, Rectangle>();
        private readonly List<PixelFont> fallbacks = new List<PixelFont>();
        private int height;
        private int spacing = 1;

        public bool Loaded { get; private set; }

        public event AssetLoadedHandler OnLoad;

        /// <summary>Reads file.json.</summary>
        public void Load(ContentManager content, string file, string name, params object[] args)
        {
            using (var json = JsonDocument.Parse(System.IO.File.ReadAllText(file + ".json")))
            {
                var root = json.RootElement;
                this.height = root.GetProperty("height").GetInt32();
                if (root.TryGetProperty("spacing", out var spacing))
                    this.spacing = spacing.GetInt32();
                foreach (var glyph in root.GetProperty("glyphs").EnumerateObject())
                {
                    if (glyph.Name.Length != 1)
                        throw new JsonException("Glyph name '" + glyph.Name + "' in " + file + ".json is not one character");
                    var g = glyph.Value;
                    this.glyphs[glyph.Name[0]] = new Rectangle(
                        g.TryGetProperty("x", out var x) ? x.GetInt32() : 0,
                        g.TryGetProperty("y", out var y) ? y.GetInt32() : 0,
                        g.GetProperty("w").GetInt32(),
                        g.TryGetProperty("h", out var h) ? h.GetInt32() : this.height);
                }
            }
            this.Loaded = true;
        }

        public void FinalizeContent()
        {
            this.OnLoad?.Invoke(this);
            this.OnLoad = null;
        }

        /// <summary>Characters this font lacks are taken from the fallback font.</summary>
        public void AddFallbackFont(PixelFont font)
        {
            this.fallbacks.Add(font);
        }

        public FontMetrics GetFontMetrics(double size, double scale, bool bold, bool italic)
        {
            double height = this.height * size * scale;
            return new FontMetrics(height);
        }

        public GlyphMetrics GetGlyphMetrics(char c)
        {
            if (c == '\n')
                return new GlyphMetrics(0);
            var font = this.Find(c) ?? this.Find('?');
            if (font == null)
                return new GlyphMetrics(0);
            if (font.glyphs.TryGetValue(c, out var glyph) || font.glyphs.TryGetValue('?', out glyph))
                return new GlyphMetrics(glyph.Width + font.spacing);
            return new GlyphMetrics(0);
        }

        /// <summary>The size of the unwrapped text at the formatting's size.</summary>
        public SizeF Measure(string text, Formatting formatting)
        {
            double size = formatting != null ? formatting.Size : 1;
            var lines = TextLayout.Lay(this, text, false, 0);
            double width = 0;
            foreach (var line in lines)
            {
                if (line.Width > width)
                    width = line.Width;
            }
            return new SizeF(width * size, lines.Count * this.GetFontMetrics(size, 1, false, false).Linespace);
        }

        /// <summary>
        /// Draws the text into the area, aligned in it and, when wrapped, broken to fit its width:
        /// the characters from start, length of them (-1 to the end).
        /// </summary>
        public void DrawInto(string text, Rectangle area, Color color, HAlign hAlign, VAlign vAlign, double size = 1, bool shadow = false, int start = 0, int length = -1, bool wrapped = true, bool stroke = false, Color? strokeColor = null)
        {
            var str = new ScreenString(this, size, text, false);
            str.MaxWidth = area.Width;
            str.MaxHeight = area.Height;
            str.Wrapped = wrapped;
            str.WordWrap();
            str.Draw(new Vector2(area.Left, area.Top), color, stroke, strokeColor, new TextAlign(hAlign, vAlign), null, null, start, length);
        }

        /// <summary>This font if it has the character, else the first fallback that has it.</summary>
        private PixelFont Find(char c)
        {
            if (this.glyphs.ContainsKey(c))
                return this;
            foreach (var font in this.fallbacks)
            {
                var found = font.Find(c);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
