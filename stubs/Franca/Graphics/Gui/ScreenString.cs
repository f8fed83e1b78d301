// Stand-in for the Franca engine's ScreenString (written from its callers; text is laid out with real glyph measures, drawing records it).
using System.Collections.Generic;

namespace Franca.Gui
{
    /// <summary>
    /// A string set in a font: <see cref="WordWrap"/> lays it out into <see cref="Lines"/>, broken
    /// at line breaks and, when <see cref="Wrapped"/>, to fit <see cref="MaxWidth"/> (0 is no
    /// limit). Drawing records the text on the <see cref="ScreenLog"/>.
    /// </summary>
    public class ScreenString
    {
        private List<StringLine> lines;

        public ScreenString(IFont font, double size, string value, bool wordWrap)
        {
            this.Font = font;
            this.Size = size;
            this.Value = value;
            this.Wrapped = wordWrap;
            this.WordWrap();
        }

        public IFont Font { get; set; }

        /// <summary>The scale of the font.</summary>
        public double Size { get; set; }

        public string Value { get; set; }

        public double MaxWidth { get; set; }

        public double MaxHeight { get; set; }

        /// <summary>Whether <see cref="WordWrap"/> breaks lines to fit MaxWidth.</summary>
        public bool Wrapped { get; set; }

        /// <summary>The lines of the last layout.</summary>
        public IList<StringLine> Lines => this.lines;

        /// <summary>The width of the widest line.</summary>
        public double Width { get; private set; }

        public double Height { get; private set; }

        /// <summary>Lays the value out into lines and measures it.</summary>
        public void WordWrap()
        {
            double size = this.Size > 0 ? this.Size : 1;
            if (this.Font == null)
            {
                this.lines = new List<StringLine> { new StringLine(0, this.Value ?? "", 0) };
                this.Width = this.Height = 0;
                return;
            }
            this.lines = TextLayout.Lay(this.Font, this.Value, this.Wrapped, this.MaxWidth / size);
            double width = 0;
            foreach (var line in this.lines)
            {
                if (line.Width > width)
                    width = line.Width;
            }
            this.Width = width * size;
            this.Height = this.lines.Count * this.Font.GetFontMetrics(size, 1, false, false).Linespace;
        }

        /// <summary>
        /// Draws the laid-out text at the position: the characters from start, length of them (-1
        /// to the end), each at its place in the whole layout.
        /// </summary>
        public void Draw(Vector2 position, Color color, bool stroke = false, Color? strokeColor = null, TextAlign? textAlign = null, Color? shadowColor = null, Vector2? shadowOffset = null, int start = 0, int length = -1)
        {
            if (this.lines == null)
                this.WordWrap();
            ScreenLog.Record(TextLayout.Visible(this.lines, start, length));
        }

        public void Draw(Vector2 position, Color color, bool stroke, Color strokeColor, TextAlign align)
        {
            this.Draw(position, color, stroke, strokeColor, textAlign: align);
        }

        public void Draw(Vector2 position, Color color, HdrColor stroke)
        {
            this.Draw(position, color, true, new Color((int)(stroke.R * 255), (int)(stroke.G * 255), (int)(stroke.B * 255), (int)(stroke.A * 255)));
        }
    }
}
