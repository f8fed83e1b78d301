/*
 * Holds the text and credits colors the game draws with. Each color is a read-write property over
 * a field with a built-in default. One static helper builds reduced-flashing variants of a
 * sprite's palettes. It caches its result in the caller's own variable, passed by reference, so
 * the work is done once for each cache and the same array is returned afterwards.
 */
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen
{
    public class ColorProfile
    {
        public Color TextColor { get => textColor; set => textColor = value; }

        public Color TextStroke { get => textStroke; set => textStroke = value; }

        public Color LevelIndicatorText { get => levelIndicatorText; set => levelIndicatorText = value; }

        public Color LevelIndicatorStroke { get => levelIndicatorStroke; set => levelIndicatorStroke = value; }

        public Color InactiveTextColor { get => inactiveTextColor; set => inactiveTextColor = value; }

        public Color InactiveTextStroke { get => inactiveTextStroke; set => inactiveTextStroke = value; }

        public Color DisabledTextColor { get => disabledTextColor; set => disabledTextColor = value; }

        public Color DisabledTextStroke { get => disabledTextStroke; set => disabledTextStroke = value; }

        public Color CreditsColor { get => creditsColor; set => creditsColor = value; }

        public Color CreditsHighlight { get => creditsHighlight; set => creditsHighlight = value; }

        public Color CreditsStroke { get => creditsStroke; set => creditsStroke = value; }

        public Color DangerTextColor { get => dangerTextColor; set => dangerTextColor = value; }

        public Color DangerTextStroke { get => dangerTextStroke; set => dangerTextStroke = value; }

        /// <summary>
        /// The cache is built only while lowFlashingPals is null, and later calls return it without
        /// looking at the other arguments. If the sprite's base palette is the default palette, or
        /// normalPals is null, it returns normalPals and leaves the cache null, so the same check
        /// runs again on the next call.
        /// </summary>
        public static string[] GetLowFlashingPalettes(ref string[] lowFlashingPals, string[] normalPals, AssetType spriteAsset, int[] flashingPalIndices, double strength = Core.ReducedFlashingStrength)
        {
            if (lowFlashingPals == null)
            {
                var p = Assets.Get<ISprite>(spriteAsset).GetBaseDefaultPalette();

                if (p == Palette.DefaultPalette) return normalPals;

                if (normalPals == null) return normalPals;

                lowFlashingPals = new string[normalPals.Length];
                for (int i = 0; i < normalPals.Length; i++)
                {
                    // Strength is clamped to 0..1 and inverted before use: a strength of 0.75
                    // passes 0.25, and any value above 1 passes 0.
                    lowFlashingPals[i] = Palette.MakeLowFlashingPal(normalPals[i], flashingPalIndices, p, 1 - Calc.Clamp(strength, 0, 1));
                }
            }

            return lowFlashingPals;
        }

        /// <summary>
        /// Defaults in effect until a setter replaces them; the stroke fields pair with the text
        /// fields on the same line.
        /// </summary>
        private Color textColor = new Color(0xef, 0xef, 0xef), textStroke = new Color(0x17, 0x17, 0x17);
        private Color levelIndicatorText = new Color(0xef, 0xef, 0xef), levelIndicatorStroke = new Color(0x42, 0x21, 0x36);
        private Color inactiveTextColor = new Color(0xc2, 0xc3, 0xc7), inactiveTextStroke = new Color(0x17, 0x17, 0x17);
        private Color disabledTextColor = new Color(0x8f, 0x8f, 0x8f), disabledTextStroke = new Color(0x17, 0x17, 0x17);

        private Color creditsColor = new Color(0xef, 0xef, 0xef), creditsHighlight = new Color(0xff7deff3u, true), creditsStroke = new Color(0x42, 0x21, 0x36);
        private Color dangerTextColor = new Color(0xef, 0xef, 0xef), dangerTextStroke = new Color(0x17, 0x17, 0x17);
    }
}
