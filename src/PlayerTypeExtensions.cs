/*
 * Helpers over PlayerType: a check for which players can super, and the enum's values sorted once
 * by number.
 */
using System;
using System.Linq;

namespace RalsaFen
{
    public static class PlayerTypeExtensions
    {
        public static bool CanSuper(this PlayerType type)
        {
            return type == PlayerType.Yuzu || type == PlayerType.Kiri;
        }
        public static readonly PlayerType[] EnumValues = Enum.GetValues(typeof(PlayerType))
            .Cast<PlayerType>().OrderBy(v => (int)v).ToArray();
    }
}
