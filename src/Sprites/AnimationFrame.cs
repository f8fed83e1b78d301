using Franca;

namespace RalsaFen.Sprites
{
    /// <summary>
    /// One frame: its own sub-texture cut from the atlas plus the source rectangle it came from.
    /// </summary>
    public class AnimationFrame
    {
        /// <summary>
        /// The source texture and source rectangle frame within a given atlas.
        /// </summary>
        public readonly SubTexture Texture;

        /// <summary>
        /// The source rectangle of the frame within the atlas.
        /// </summary>
        public readonly Rectangle Source;

        public readonly int Width;
        public readonly int Height;

        /// <summary>
        /// The index of this frame. You cannot rely on the index of a given frame relative to its associated array of AnimationFrames within a parent Animation object, as the JSON animation data may override the frame index value to re-index its associated frames.
        /// </summary>
        public readonly int FrameIndex;

        /// <summary>
        /// Width and Height equal the source rectangle, not the frame's base size.
        /// </summary>
        public AnimationFrame(Texture texture, Rectangle source, int frameIndex)
        {
            Texture = new SubTexture(texture, source);
            Source = source;
            Width = Source.Width;
            Height = Source.Height;
            FrameIndex = frameIndex;
        }

        public AnimationFrame(SubTexture texture, Rectangle source, int frameIndex)
        {
            Texture = new SubTexture(texture, source);
            Source = source;
            Width = Source.Width;
            Height = Source.Height;
            FrameIndex = frameIndex;
        }

        public override string ToString()
        {
            return $"Region({Source.Location.X},{Source.Location.Y},{Source.Size.Width},{Source.Size.Height})";
        }
    }
}
