using System;

namespace RalsaFen.Sprites
{
    /// <summary>
    /// Index 0 is invalid, so default(EmoteAnim) never passes IsValidEmote.
    /// </summary>
    public readonly partial struct EmoteAnim
    {
        /// <summary>The anim index. Must be between 1-32. (NOTE: Different from the Anim type in PlayerSprite.) 0 is an invalid value.</summary>
        public readonly int Index;

        /// <summary>How long the animation should remain stopped at the very end of the animation.
        /// This can also be <see cref="TimeSpan.MinValue"/> to indicate that the animation should remain showing the last frame permanently.</summary>
        public readonly TimeSpan Freeze;

        /// <summary>Factor applied to the animation speed.</summary>
        public readonly double AnimSpeed;

        public readonly bool ResetAnimWhenDone;

        public readonly bool Loop;

        /// <summary>
        /// Leaves Freeze at zero, meaning no pause at the end.
        /// </summary>
        public EmoteAnim(int index, double animSpeed = 1, bool resetAnimWhenDone = false, bool loop = false)
        {
            Index = index;
            Freeze = TimeSpan.Zero;
            AnimSpeed = animSpeed;
            ResetAnimWhenDone = resetAnimWhenDone;
            Loop = loop;
        }

        public EmoteAnim(int index, TimeSpan freeze, double animSpeed = 1, bool resetAnimWhenDone = false, bool loop = false)
        {
            Index = index;
            Freeze = freeze;
            AnimSpeed = animSpeed;
            ResetAnimWhenDone = resetAnimWhenDone;
            Loop = loop;
        }

        /// <summary>Returns a version of this <see cref="EmoteAnim"/> with the freeze removed and looping turned off.</summary>
        public EmoteAnim RemoveFreeze()
        {
            return new EmoteAnim(Index, TimeSpan.Zero, AnimSpeed, ResetAnimWhenDone, false);
        }

        /// <summary>
        /// Any negative Freeze counts as permanent, not only TimeSpan.MinValue.
        /// </summary>
        public bool IsPermanentFreeze => Freeze < TimeSpan.Zero;
        public bool IsValidEmote => Index >= 1 && Index <= 32;
    }
}
