using Franca;

namespace RalsaFen.Sprites
{
    public partial class PackedFrame
    {
        /// <summary>
        /// The frame's region is drawn at its offset within the base frame, mirrored within the
        /// base size when flipped, so trimmed frames line up. As with BasicSpriteFrame, scale is
        /// not passed to the batch.
        /// </summary>
        public void Draw(SpriteBatch batch, Vector2 pos, Color color, float angle, Vector2 originOffset, SizeF scale,
            SpriteEffects effects, float depthTop, float depthBottom)
        {
            AnimationFrame region = Frame.Region;
            int x = (effects & SpriteEffects.FlipHorizontally) != 0 ? Frame.BaseWidth - Frame.Offset.X - region.Width : Frame.Offset.X;
            int y = (effects & SpriteEffects.FlipVertically) != 0 ? Frame.BaseHeight - Frame.Offset.Y - region.Height : Frame.Offset.Y;
            batch.Draw(region.Texture, pos, color, angle, originOffset - new Vector2(x, y), effects, depthTop, depthBottom);
        }
    }
}
