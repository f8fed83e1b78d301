/*
 * Holds a fixed, static catalogue of achievements and the level tables used to decide when some of
 * them are earned. The catalogue list is built once and then indexed by Ident into the lookup that
 * GetAchievement reads, so identifiers must be unique. FlawlessVictory and WaterLevels tie level
 * identifiers to this catalogue. The static flags and UBootLevels are shared mutable state that
 * nothing here resets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Franca;

namespace RalsaFen
{
    public class Achievement
    {
        /// <summary>
        /// These are static, so they keep their values from one level to the next unless the code
        /// that sets them clears them.
        /// </summary>
        public static bool HitThisLevel;
        public static bool SuperFoxThisLevel;

        public static ReadOnlyCollection<Achievement> Achievements => achievements;

        /// <summary>
        /// Returns null instead of throwing when ident is null or not in the catalogue. The match
        /// is case-sensitive because the lookup is built with the default string comparer, so
        /// "monty_hall" returns null while "MONTY_HALL" finds the entry.
        /// </summary>
        public static Achievement GetAchievement(string ident)
        {
            if (ident == null) return null;
            if (!achievementsByName.TryGetValue(ident, out Achievement ach)) return null;
            return ach;
        }

        /// <summary>
        /// Ident is fixed after construction because it is the lookup key. Name, Description and
        /// Unlocked can change freely on each instance.
        /// </summary>
        public string Ident { get; private set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Unlocked;

        public Achievement(string ident, string name, string desc)
        {
            Ident = ident;
            Name = name;
            Description = desc;
        }

        /// <summary>
        /// Maps a level identifier to the Ident of its flawless achievement, with keys compared by
        /// StringHelper.CaseInsensitiveComparer. Each value matches an Ident in the catalogue, so
        /// passing the value for "2-8" to GetAchievement yields the FLAWLESS_BENKEI entry.
        /// </summary>
        public static ReadOnlyDictionary<string, string> FlawlessVictory = new ReadOnlyDictionary<string, string>(new Dictionary<string, string>(StringHelper.CaseInsensitiveComparer) {
            { "2-8", "FLAWLESS_BENKEI" },
            { "3-8", "FLAWLESS_MUSASHI" },
            { "4-8", "FLAWLESS_KAGUYA" },
            { "5-8", "FLAWLESS_KOJIRO" },
        });


        /// <summary>
        /// Starts empty and, unlike the other tables, is a plain mutable list.
        /// </summary>
        public static List<string> UBootLevels = new List<string>();

        /// <summary>
        /// Holds three groups, each made of a base water level and its variants. For example,
        /// "3-3a" sits in the first group alongside "3-3" and "3-3b".
        /// </summary>
        public static ReadOnlyCollection<string>[] WaterLevels = new []
        {
            new List<string> { "3-3", "3-3a", "3-3b" }.AsReadOnly(),
            new List<string> { "3-5", "3-5a" }.AsReadOnly(),
            new List<string> { "3-7", "3-7a", "3-7b" }.AsReadOnly(),
        };

        /// <summary>
        /// The catalogue in declaration order. Its Idents must be unique, or building
        /// achievementsByName below throws during type initialization.
        /// </summary>
        private static readonly ReadOnlyCollection<Achievement> achievements = new List<Achievement>
        {
            new Achievement("MONTY_HALL", "Monty Hall Problem", "You either got lucky, or found the solution to the Monty Hall problem."),
            new Achievement("MEMORY_FULL_CLEAR", "Eidetic Memory", "Fully clear the memory game board."),
            new Achievement("GET_SCARF", "Comfy Scarf", "Get a scarf. It doesn't do anything, but it sure is comfy."),
            new Achievement("SCARF_PERCENT", "Scarf Aficionado", "Reach the final boss while wearing the comfy scarf."),
            new Achievement("GOBLINS_GROTTO", "Goblin's Grotto", "Clear all four kaizo levels in the bonus world."),
            new Achievement("ACT1_CLEAR", "Act 1 Clear", "Complete the first act."),
            new Achievement("ACT2_CLEAR", "Act 2 Clear", "Complete the second act."),

            new Achievement("UNDERWATER_BOOT", "U-Boot", "Start and clear a water level (3-3, 3-5, or 3-7) while riding the big boot."),
            new Achievement("GHOST_WHISPERER", "Ghost Whisperer", "Help a tormented spirit move on."),
            new Achievement("FINAL_WORDS", "Final Words", "Deliver the letter entrusted to you."),
            new Achievement("CUSTOM_LEVEL", "Pelteno Maker", "Open the mods menu and play a custom level."),
            new Achievement("FANTASY_CONSOLE", "Fantasy Console", "Open the mods menu and play a minigame."),
            new Achievement("SEWER_LEVEL", "The Sewer Level", "Find an alternate route to the Fire Guardian."),
            new Achievement("GAME_DEVELOPER", "Game Developer", "Create your own minigame using Lua."),
            new Achievement("MAXIMUM_NOSTALGIA", "Maximum Nostalgia", "Open the options menu and enable the CRT filter."),
            new Achievement("FLAWLESS_BENKEI", "Flawless Victory: Earth", "Beat the Earth Guardian without taking a hit."),
            new Achievement("FLAWLESS_MUSASHI", "Flawless Victory: Water", "Beat the Water Guardian without taking a hit."),
            new Achievement("FLAWLESS_KAGUYA", "Flawless Victory: Ice", "Beat the Ice Guardian without taking a hit."),
            new Achievement("FLAWLESS_KOJIRO", "Flawless Victory: Air", "Beat the Air Guardian without taking a hit."),
            new Achievement("HAUNTED_HEIST_MASTER", "Heist Hero", "Escape with all the treasure in Haunted Heist."),
            new Achievement("BEETLE_DASH_MASTER", "Beetle Boss", "Beat Beetle Dash with 10,000 points."),
            new Achievement("KAPPA_QUEST_MASTER", "Cucumber Corsair", "Finish Kappa Quest with 10,000 points."),
            new Achievement("BARKANOID_MASTER", "Paddle Pro", "Beat Barkanoid with 10,000 points."),
            new Achievement("TENGU_THUMP_MASTER", "Hammer Hotshot", "Beat Tengu Thump with 10,000 points."),
            new Achievement("COLESLAW", "A Healthy Snack", "Get first place in Magma Marathon with Coleslaw."),
            new Achievement("DANCE_CARD", "Dance Card", "Dance at the festival."),
            new Achievement("CUTTING_EDGE_TECH", "Cutting Edge Tech", "Learn all of Kiri's special moves."),
            new Achievement("FLEET_FOOTED_FOX", "Fleet Footed Fox", "Beat 4-7 without rainbow fox power."),
            new Achievement("GIRLFRIEND_STEALING_WITCH", "Girlfriend-Stealing Witch", "Promise to free the girlfriend-stealing witch."),
            new Achievement("THE_HARD_GOODBYE", "The Hard Goodbye", "Show Erin what you've learned in your final fight with her."),
        }.AsReadOnly();

        /// <summary>
        /// Static fields initialize in textual order, so this must stay below achievements. Moved
        /// above it, ToDictionary would run on a null list and type initialization would fail.
        /// </summary>
        private static readonly ReadOnlyDictionary<string, Achievement> achievementsByName =
            new ReadOnlyDictionary<string, Achievement>(achievements.ToDictionary(ach => ach.Ident));
    }
}
