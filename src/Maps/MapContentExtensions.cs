/*
 * Loads a map through the content manager and marks it as root or not, leaving a null result
 * unchanged.
 */
using Franca;

namespace RalsaFen.Maps {
    public static class MapContentExtensions {
        public static Map LoadMap(this ContentManager content, string file, bool isBackground = false, bool isMinigameMap = false, bool isRoot = false) {
            var map = content.Load<Map>(file, isBackground, isMinigameMap);
            if (map != null) map.IsRoot = isRoot;
            return map;
        }
    }
}
