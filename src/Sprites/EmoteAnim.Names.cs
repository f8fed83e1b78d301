using System;

namespace RalsaFen.Sprites
{
    /// <summary>
    /// Emote slots shared by name: Alert and Unalert for enemies that notice the player, Heart for
    /// the player's victory pose and Tired while the player is held by a grabber.
    /// </summary>
    public readonly partial struct EmoteAnim
    {
        public const int Alert = 1;
        public const int Unalert = 2;
        public const int Heart = 1;

        /// <summary>
        /// Emote 16, the flinch slot, played once.
        /// </summary>
        public static readonly EmoteAnim Tired = new EmoteAnim(16, 1, false, false);
    }
}
