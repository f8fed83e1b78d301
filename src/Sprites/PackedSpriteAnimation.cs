using System;
using System.Collections.Generic;

namespace RalsaFen.Sprites
{
    /// <summary>
    /// An atlas animation as a packed sprite plays it: its frames, each lasting its duration in
    /// units of 100 ms (the rate animation time advances at, 10 units a second), and the events
    /// tied to its frames.
    /// </summary>
    public class PackedSpriteAnimation
    {
        private static readonly TimeSpan unitTime = TimeSpan.FromMilliseconds(100);

        private readonly PackedFrame[] frames;

        public PackedSpriteAnimation(Animation animation, List<AnimEvent> events)
        {
            this.frames = new PackedFrame[animation.FrameCount];
            for (int i = 0; i < this.frames.Length; i++)
            {
                var frame = animation[i];
                // A frame with no duration counts as one unit, so the total never comes to zero.
                double units = frame.Duration > TimeSpan.Zero ? frame.Duration / unitTime : 1;
                this.frames[i] = new PackedFrame(frame, units);
                TotalFrames += units;
            }
            Events = events;
        }

        public PackedFrame this[int index] => this.frames[index];

        public int Count => this.frames.Length;

        /// <summary>
        /// The length of one cycle in animation time units.
        /// </summary>
        public double TotalFrames { get; }

        public List<AnimEvent> Events { get; }
    }
}
