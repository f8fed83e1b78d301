/*
 * Draws and measures text through one lazily created ScreenString that every method here shares.
 * Each call reapplies the main font, then an optional font override, the size limits, the wrap
 * flag and the text. It then runs WordWrap and only after that draws or reads Width and Height, so
 * no setting from an earlier call carries over. The overloads without a font pass null, which
 * keeps the main font.
 */
using Franca;
using Franca.Gui;

namespace RalsaFen
{
    public static class MainFont
    {
        private static ScreenString _screenStr;

        /// <summary>
        /// Creates the shared ScreenString on first use and resets its Font to Core.MainFont on
        /// every read, which undoes any font override a previous call left on it.
        /// </summary>
        private static ScreenString screenStr
        {
            get
            {
                _screenStr = _screenStr ?? Core.MakeDefaultScreenString();
                _screenStr.Font = Core.MainFont;
                return _screenStr;
            }
        }

        public static void Draw(string text, Vector2 pos, Color textColor, Color strokeColor)
        {
            Draw((IFont)null, text, pos, textColor, strokeColor);
        }

        /// <summary>
        /// Draws unaligned, unwrapped, stroked text at pos; the limits here are set to
        /// uint.MaxValue, unlike the 0 used by DrawAligned.
        /// </summary>
        public static void Draw(IFont font, string text, Vector2 pos, Color textColor, Color strokeColor)
        {
            var ss = screenStr;
            if (font != null)
                ss.Font = font;

            ss.MaxWidth = uint.MaxValue;
            ss.MaxHeight = uint.MaxValue;
            ss.Wrapped = false;
            ss.Value = text;
            ss.WordWrap();
            ss.Draw(pos, textColor, stroke: true, strokeColor: strokeColor);
        }

        public static void DrawAligned(string text, int x, int y, Color textColor, HAlign hAlign, VAlign vAlign, Color strokeColor)
        {
            DrawAligned((IFont)null, text, x, y, textColor, hAlign, vAlign, strokeColor);
        }

        public static void DrawAligned(IFont font, string text, int x, int y, Color textColor, HAlign hAlign, VAlign vAlign, Color strokeColor)
        {
            var ss = screenStr;
            if (font != null)
                ss.Font = font;

            ss.MaxWidth = 0;
            ss.MaxHeight = 0;
            ss.Wrapped = false;
            ss.Value = text;
            ss.WordWrap();

            ss.Draw(new Vector2(x, y), textColor, stroke: true, strokeColor: strokeColor, textAlign: new TextAlign(hAlign, vAlign));
        }

        public static void DrawAligned(string text, Vector2 pos, Color textColor, HAlign hAlign, VAlign vAlign, Color strokeColor)
        {
            // Rounds both coordinates to whole pixels before the integer overload aligns the text,
            // e.g. (10.6, 4.2) becomes (11, 4).
            DrawAligned(text, pos.X.Round(), pos.Y.Round(), textColor, hAlign, vAlign, strokeColor);
        }
        
        public static void DrawInto(string text, Rectangle area, Color color, HAlign hAlign, VAlign vAlign, bool wrapped = true, bool stroke = true, Color? strokeColor = default)
        {
            DrawInto(null, text, area, color, hAlign, vAlign, wrapped, stroke, strokeColor);
        }
        
        public static void DrawInto(IFont font, string text, Rectangle area, Color color, HAlign hAlign, VAlign vAlign, bool wrapped = true, bool stroke = true, Color? strokeColor = default)
        {
            var ss = screenStr;

            if (font != null)
                ss.Font = font;
            ss.MaxWidth = area.Width;
            ss.MaxHeight = area.Height;
            ss.Wrapped = wrapped;
            ss.Value = text;
            ss.WordWrap();

            // Text is laid out from the area's top-left corner within its width and height; a null
            // strokeColor falls back to the text color, and stroke can be turned off entirely.
            ss.Draw(new Vector2(area.Left, area.Top), color, textAlign: new TextAlign(hAlign, vAlign), stroke: stroke, strokeColor: strokeColor ?? color);
        }
        
        public static SizeF Measure(string text, bool wrapped = false, int maxWidth = 0, int maxHeight = 0)
        {
            return Measure(null, text, wrapped, maxWidth, maxHeight);
        }

        public static SizeF Measure(IFont font, string text, bool wrapped = false, int maxWidth = 0, int maxHeight = 0)
        {
            var ss = screenStr;

            if (font != null)
                ss.Font = font;

            ss.MaxWidth = maxWidth;
            ss.MaxHeight = maxHeight;
            ss.Wrapped = wrapped;
            ss.Value = text;
            ss.WordWrap();

            // Reports the laid-out size without drawing, using the same shared ScreenString, so
            // the result reflects whichever font, limits and wrap flag were just applied.
            return new SizeF(ss.Width, ss.Height);
        }
    }
}
