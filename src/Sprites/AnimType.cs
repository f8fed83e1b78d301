/*
 * Enumerates player animation kinds in two blocks: the movement, air, water, attack and power
 * states take implicit values from 0 upward, the 32 emote slots occupy 128 to 159, and None sits
 * at -1 below both.
 */
using System;

namespace RalsaFen.Sprites
{
    /// <summary>
    /// Type of player animation
    /// </summary>
    public enum AnimType {
        /// <summary>
        /// Standing through ButtSlide get the implicit values 0 through 30, so inserting a member
        /// here shifts every later value in this block but leaves the emote block untouched.
        /// </summary>
        Standing,
        Idle,
        Crouching,
        Moving,
        Jumping,
        DoubleJump,
        Apex,
        Falling,
        Gliding,
        Sprinting,
        SprintingJump,
        SprintingApex,
        SprintingFall,
        Skidding,
        Floating,
        Sinking,
        Swimming,
        Spinning,
        Dying,
        PowerUp,
        PowerDown,
        Shoot,
        Curl,
        Rise,
        Ball,
        Roll,
        Kick,
        SpecialWindUp,
        SpecialEaseOut,
        WallSlide,
        ButtSlide,
        /// <summary>
        /// Emote N has value 127 + N; for example Emote5 is 128 + 4 = 132. The explicit base keeps
        /// the emote block fixed at 128 to 159 however many states precede it.
        /// </summary>
        Emote1 = 128 + 0,
        Emote2 = 128 + 1,
        Emote3 = 128 + 2,
        Emote4 = 128 + 3,
        Emote5 = 128 + 4,
        Emote6 = 128 + 5,
        Emote7 = 128 + 6,
        Emote8 = 128 + 7,
        Emote9 = 128 + 8,
        Emote10 = 128 + 9,
        Emote11 = 128 + 10,
        Emote12 = 128 + 11,
        Emote13 = 128 + 12,
        Emote14 = 128 + 13,
        Emote15 = 128 + 14,
        Emote16 = 128 + 15,
        Emote17 = 128 + 16,
        Emote18 = 128 + 17,
        Emote19 = 128 + 18,
        Emote20 = 128 + 19,
        Emote21 = 128 + 20,
        Emote22 = 128 + 21,
        Emote23 = 128 + 22,
        Emote24 = 128 + 23,
        Emote25 = 128 + 24,
        Emote26 = 128 + 25,
        Emote27 = 128 + 26,
        Emote28 = 128 + 27,
        Emote29 = 128 + 28,
        Emote30 = 128 + 29,
        Emote31 = 128 + 30,
        Emote32 = 128 + 31,
        /// <summary>
        /// No animation, as when no override is set.
        /// </summary>
        None = -1
    }
}
