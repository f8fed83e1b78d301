/*
 * A named marker on an animation frame; ToString formats the frame number with the invariant
 * culture so the output doesn't vary by locale.
 */
using System;

namespace RalsaFen.Sprites
{
    public readonly struct AnimEvent
    {
        public readonly string Name;
        public readonly int Frame;

        public AnimEvent(string name, int frame)
        {
            Name = name;
            Frame = frame;
        }

        public override string ToString()
            => FormattableString.Invariant($"AnimEvent({Frame}:{Name})");
    }
}
