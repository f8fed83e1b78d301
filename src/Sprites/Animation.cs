using Franca;

namespace RalsaFen.Sprites
{
    /// <summary>
    /// Animation whose frames all come from a texture given up front instead of an image path in
    /// the JSON.
    /// </summary>
    public class Animation : PackedAnimation<SubTexture, AnimationFrame>
    {
        private readonly SubTexture texture;

        public Animation(SubTexture texture)
        {
            this.texture = texture;
        }

        /// <summary>
        /// This override means the "image" key is never required or read.
        /// </summary>
        protected override void ImageFromJson(JVal json)
        {
            // Note this is overriden so that we can use the given texture instead of loading from file as texture.
            // The texture argument is set by constructor.
            Image = texture;
        }

        protected override SubTexture LoadImage(string path)
        {
            return texture;
        }

        /// <summary>
        /// The frame index is passed through unchanged, not derived from the frame's position.
        /// </summary>
        protected override AnimationFrame LoadRegion(SubTexture texture, int x, int y, int width, int height, int frameIndex)
        {
            return new AnimationFrame(texture, new Rectangle(x, y, width, height), frameIndex);
        }
    }
}
