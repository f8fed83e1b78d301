// Stand-in for the Franca engine's record of the text drawn on screen (the stand-in's only view of the screen).
using System.Collections.Generic;

namespace Franca
{
    /// <summary>
    /// Every text draw records its string here, in draw order; the window takes the list after
    /// each frame.
    /// </summary>
    public static class ScreenLog
    {
        private static List<string> frame = new List<string>();

        /// <summary>Records one drawn string; line breaks become spaces, blank strings are skipped.</summary>
        public static void Record(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return;
            frame.Add(text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ').Trim());
        }

        /// <summary>Returns the strings drawn since the last call and starts a new frame.</summary>
        public static List<string> TakeFrame()
        {
            var taken = frame;
            frame = new List<string>();
            return taken;
        }
    }
}
