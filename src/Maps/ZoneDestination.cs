/*
 * Describes where a zone leads: a map name, a position, a flip flag and an optional scene name.
 * FromJson builds one from an object's "zoneTo", "zoneX", "zoneY", "zoneFlip" and "zoneScene"
 * values, and the equality operators defer to Equals.
 */
using Franca;
using System;

namespace RalsaFen.Maps
{
    public readonly partial struct ZoneDestination : IEquatable<ZoneDestination>
    {
        public readonly string MapName;
        public readonly PointF Position;
        public readonly bool Flip;
        public readonly string SceneName;

        public ZoneDestination(string mapName, PointF position = default, bool flip = false, string sceneName = null)
        {
            MapName = mapName;
            Position = position;
            Flip = flip;
            SceneName = sceneName;
        }

        public override bool Equals(object obj)
        {
            return obj is ZoneDestination && Equals((ZoneDestination)obj);
        }

        public static bool operator ==(ZoneDestination destination1, ZoneDestination destination2)
        {
            return destination1.Equals(destination2);
        }

        public static bool operator !=(ZoneDestination destination1, ZoneDestination destination2)
        {
            return !(destination1 == destination2);
        }

        public static ZoneDestination FromJson(JVal json)
        {
            // A non-object, or a missing or non-string "zoneTo", gives the default value, whose
            // MapName is null.
            if (!json.IsObject || !json.ContainsKey("zoneTo")) return new ZoneDestination();
            JVal v = json["zoneTo"];
            if (!v.IsString) return new ZoneDestination();
            double x, y;
            // Both coordinates must be numbers; if either is missing or of another kind, both fall
            // back to 0.
            if ((!json.ContainsKey("zoneX")) || (!json.ContainsKey("zoneY")) || (!json["zoneX"].IsNumber) || (!json["zoneY"].IsNumber))
            {
                x = 0.0;
                y = 0.0;
            }
            else
            {
                x = (double)json["zoneX"];
                y = (double)json["zoneY"];
            }
            string zoneName = ((string)v).Trim();
            // When the name carries an extension, everything from the last '.' is cut off, so
            // "cave.json" becomes "cave"; the name has already been trimmed.
            if (Platform.GetFileName(zoneName) != Platform.GetFileNameWithoutExtension(zoneName)) // has an extension
            {
                int i = zoneName.LastIndexOf('.');
                if (i >= 0) zoneName = zoneName.Substring(0, i);
            }
            bool flip;
            // Only a real boolean sets the flip; any other value, such as the string "true",
            // leaves it false.
            if (!json.ContainsKey("zoneFlip") || (!json["zoneFlip"].IsBool))
                flip = false;
            else
                flip = (bool)json["zoneFlip"];

            string sceneName = null;
            // The scene name is kept exactly as given, without the trimming applied to the map
            // name.
            if (json.ContainsKey("zoneScene") && json["zoneScene"].IsString) {
                sceneName = (string)json["zoneScene"];
            }

            return new ZoneDestination(zoneName, new PointF(x, y), flip, sceneName);
        }
    }
}
