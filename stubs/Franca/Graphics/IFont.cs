// Stand-in for the Franca engine's IFont, FontMetrics and GlyphMetrics (written from their callers).
namespace Franca
{
    /// <summary>The line measures of a font at a size.</summary>
    public struct FontMetrics
    {
        public FontMetrics(double linespace)
        {
            this.Linespace = linespace;
        }

        /// <summary>The distance from one line to the next.</summary>
        public double Linespace { get; }
    }

    /// <summary>The measures of one glyph.</summary>
    public struct GlyphMetrics
    {
        public GlyphMetrics(double width)
        {
            this.Width = width;
        }

        /// <summary>The advance: how far the next glyph starts.</summary>
        public double Width { get; }
    }

    /// <summary>A font that text can be measured and laid out with.</summary>
    public interface IFont
    {
        FontMetrics GetFontMetrics(double size, double scale, bool bold, bool italic);

        /// <summary>The measures of a character at size 1.</summary>
        GlyphMetrics GetGlyphMetrics(char c);
    }
}
