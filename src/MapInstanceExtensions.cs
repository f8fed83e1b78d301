/*
 * Hands out entity IDs: with a map, its NextEntID counter, post-incremented; without one, the
 * negated output of a shared static LFSR, redrawn once if zero.
 */
using Franca;
using RalsaFen.Entities;
using RalsaFen.Maps;

namespace RalsaFen
{
    public static class MapInstanceExtensions
    {
        private static LFSR random = new LFSR(30, 1);

        public static int MakeEntID(this MapInstance map)
        {
            if (map == null)
            {
                int num = -((int)random.Shift());
                if (num == 0) num = -((int)random.Shift());
                return num;
            }
            return map.NextEntID++;
        }
    }
}
