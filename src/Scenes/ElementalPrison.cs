/*
 * Spawns decorations for the elemental prison areas of a map from the five orb states. Every
 * statue area gets its decorations, but gate areas get theirs only while the gate is still locked.
 */
using RalsaFen.Entities;
using RalsaFen.Maps;
using RalsaFen.MiniGames;
using RalsaFen.Sprites;

namespace RalsaFen.Scenes
{
    public static class ElementalPrison
    {
        public static void Initialize(MapInstance map, bool gateUnlocked, EleOrbState earth, EleOrbState water, EleOrbState ice, EleOrbState air, EleOrbState fire)
        {
            foreach (var sa in map.SpecialAreas)
            {
                if (!gateUnlocked)
                {
                    var gate = sa as ElePrisonGateArea;
                    if (gate != null)
                    {
                        gate.SpawnDeco(map, earth, water, ice, air, fire);
                    }
                }

                var cell = sa as ElementalStatueArea;
                if (cell != null)
                {
                    cell.SpawnDeco(map, earth, water, ice, air, fire);
                }
            }
        }
    }
}
