/*
 * Looks up which prize identifier to hand out for a given player and world, using a fixed static
 * table and the fallbacks described on GetPrize.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaFen
{
    public static class MontyHallGame
    {
        /// <summary>
        /// Keyed by player, then by world number from 1 to 6; the field is public and writable, so
        /// any code can replace tables at run time.
        /// </summary>
        public static Dictionary<PlayerType, Dictionary<int, string>> Prizes =
            new Dictionary<PlayerType, Dictionary<int, string>>()
            {
                {
                    PlayerType.Yuzu,
                    new Dictionary<int, string>()
                    {
                        { 1,"pow-cloud" },
                        { 2,"pow-cloud" },
                        { 3,"pow-cloud" },
                        { 4,"pow-cloud" },
                        { 5,"pow-cloud" },
                        { 6,"pow-cloud" },
                    }
                },
                {
                    PlayerType.Kiri,
                    new Dictionary<int, string>()
                    {
                        { 1,"pow-cloud" },
                        { 2,"pow-cloud" },
                        { 3,"pow-cloud" },
                        { 4,"pow-cloud" },
                        { 5,"pow-cloud" },
                        { 6,"pow-cloud" },
                    }
                },
            };
        /// <summary>
        /// Unknown player: the first table is used. Unknown world: that table's first prize is
        /// used. Returns "pow-pelteno" when there are no tables, or when the fallback entry is
        /// missing or empty.
        /// </summary>
        public static string GetPrize(PlayerType activePlayer,int currentWorld)
        {
            if(!Prizes.TryGetValue(activePlayer,out var prizes))
            {
                prizes=Prizes.Values.FirstOrDefault();
                if(prizes==null)
                    return "pow-pelteno";
            }

            // Example: GetPrize(PlayerType.Kiri, 9) finds Kiri's table, misses world 9 and returns
            // that table's first value, "pow-cloud".
            if(!prizes.TryGetValue(currentWorld,out var prize))
            {
                prize=prizes.Values.FirstOrDefault();
                if(prize.IsNullOrEmpty())
                    return "pow-pelteno";
            }

            return prize;
        }
    }
}
