// Stand-in for the Franca engine's text layout (line breaking and word wrap), shared by ScreenString and PixelFont.
using System.Collections.Generic;
using System.Text;

namespace Franca.Gui
{
    internal static class TextLayout
    {
        /// <summary>
        /// Breaks the text at line breaks and, when wrapping with a positive width, between words,
        /// so no line is wider than maxWidth (given at size 1). A word wider than that is broken
        /// between characters. A line break or the space a line is broken at belongs to no line.
        /// There is always at least one line.
        /// </summary>
        public static List<StringLine> Lay(IFont font, string text, bool wrap, double maxWidth)
        {
            var lines = new List<StringLine>();
            text = text ?? "";
            int start = 0;
            while (true)
            {
                int end = text.IndexOf('\n', start);
                if (end < 0)
                    end = text.Length;
                LayParagraph(font, text, start, end, wrap && maxWidth > 0, maxWidth, lines);
                if (end >= text.Length)
                    break;
                start = end + 1;
            }
            return lines;
        }

        public static double Measure(IFont font, string text, int start, int end)
        {
            double width = 0;
            for (int i = start; i < end; i++)
            {
                if (text[i] != '\r')
                    width += font.GetGlyphMetrics(text[i]).Width;
            }
            return width;
        }

        private static void LayParagraph(IFont font, string text, int start, int end, bool wrap, double maxWidth, List<StringLine> lines)
        {
            if (!wrap)
            {
                Add(font, text, start, end, lines);
                return;
            }
            int lineStart = start;
            double lineWidth = 0;
            int i = start;
            while (i < end)
            {
                // The next word and the space before it.
                int wordStart = i;
                while (wordStart < end && text[wordStart] == ' ')
                    wordStart++;
                int wordEnd = wordStart;
                while (wordEnd < end && text[wordEnd] != ' ')
                    wordEnd++;
                double spaceWidth = Measure(font, text, i, wordStart);
                double wordWidth = Measure(font, text, wordStart, wordEnd);
                if (lineWidth + spaceWidth + wordWidth <= maxWidth || (lineStart == i && wordWidth <= maxWidth))
                {
                    lineWidth += spaceWidth + wordWidth;
                    i = wordEnd;
                    continue;
                }
                if (wordWidth <= maxWidth)
                {
                    // The word goes on a new line; the spaces before it belong to none.
                    Add(font, text, lineStart, i, lines);
                    lineStart = wordStart;
                    lineWidth = wordWidth;
                    i = wordEnd;
                    continue;
                }
                // A word wider than a line: fill the line with as many characters as fit.
                int c = wordStart;
                double width = lineWidth + spaceWidth;
                while (c < wordEnd)
                {
                    double glyph = font.GetGlyphMetrics(text[c]).Width;
                    if (width + glyph > maxWidth && (c > lineStart))
                    {
                        Add(font, text, lineStart, c, lines);
                        lineStart = c;
                        width = 0;
                    }
                    width += glyph;
                    c++;
                }
                lineWidth = width;
                i = wordEnd;
            }
            Add(font, text, lineStart, end, lines);
        }

        private static void Add(IFont font, string text, int start, int end, List<StringLine> lines)
        {
            // Trailing spaces and a carriage return do not count.
            int trimmed = end;
            while (trimmed > start && (text[trimmed - 1] == ' ' || text[trimmed - 1] == '\r'))
                trimmed--;
            lines.Add(new StringLine(start, text.Substring(start, end - start).TrimEnd('\r'), Measure(font, text, start, trimmed)));
        }

        /// <summary>The text of the lines that lies in [start, start + length); length -1 is to the end.</summary>
        public static string Visible(List<StringLine> lines, int start, int length)
        {
            int end = length < 0 ? int.MaxValue : start + length;
            var sb = new StringBuilder();
            foreach (var line in lines)
            {
                int from = System.Math.Max(start, line.Index);
                int to = System.Math.Min(end, line.Index + line.Value.Length);
                if (to <= from)
                    continue;
                if (sb.Length > 0)
                    sb.Append(' ');
                sb.Append(line.Value, from - line.Index, to - from);
            }
            return sb.ToString();
        }
    }
}
