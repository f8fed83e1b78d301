using System;

namespace RalsaFen.Maps
{
    /// <summary>
    /// Represents a frame of a tiled tile's named trigger animation
    /// </summary>
    public readonly struct TiledAnimFrame
    {
        /// <summary>
        /// Gets the frame ID within the Tiled data for this frame of animation
        /// </summary>
        public readonly int ID;

        /// <summary>
        /// Gets the duration of this animation frame
        /// </summary>
        public readonly TimeSpan Duration;

        /// <summary>
        /// Creates a new animation frame structure
        /// </summary>
        /// <param name="id"></param>
        /// <param name="duration"></param>
        public TiledAnimFrame(int id, TimeSpan duration)
        {
            // The ID is the Tiled frame ID as stored in the map data, with no lookup done here.
            this.ID = id;
            this.Duration = duration;
        }
    }
}
