/*
 * Turns an overflow setting string into a LayerOverflow value, matching case-insensitively after
 * trimming surrounding whitespace.
 */
using Franca;
using System;

namespace RalsaFen.Maps
{
    public static class LayerOverflowHelper
    {
        public static LayerOverflow ParseFromTiled(string s, bool isHorizontal)
        {
            s = s.ToLowerInvariant().Trim();
            switch (s)
            {
                case "hide": return LayerOverflow.Hide;
                case "repeat": return LayerOverflow.Repeat;
                case "clamp": return LayerOverflow.Clamp;
                // Anything else, including an empty string, falls back to Repeat on the horizontal
                // axis and Clamp on the vertical axis.
                default: return isHorizontal ? LayerOverflow.Repeat : LayerOverflow.Clamp;
            }
        }
    }
}
