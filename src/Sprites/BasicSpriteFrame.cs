/*
 * Draws one animation frame through a SpriteBatch by passing the frame region's sub-texture to the
 * matching batch overload. The Draw variants differ only in which of depth, effects, rotation and
 * origin they forward. Variants taking depthTop and depthBottom pass rotation 0 and a zero origin
 * when none is given. Width and Height come from the region's size.
 */
using Franca;

namespace RalsaFen.Sprites
{
    public class BasicSpriteFrame : ISpriteFrame
    {
        /// <summary>
        /// Public and mutable; every Draw call reads it afresh, so reassigning it changes what the
        /// next draw shows.
        /// </summary>
        public Frame<AnimationFrame> Frame;

        public BasicSpriteFrame(Frame<AnimationFrame> frame)
        {
            Frame = frame;
        }

        public void Draw(SpriteBatch batch, Vector2 pos, Color color, float depth = 0f)
        {
            batch.Draw(Frame.Region.Texture, pos, color, depth: depth);
        }

        public void Draw(SpriteBatch batch, Vector2 pos, Color color, float depthTop, float depthBottom)
        {
            batch.Draw(Frame.Region.Texture, pos, color, 0, Vector2.Zero, SpriteEffects.None, depthTop, depthBottom);
        }

        public void Draw(SpriteBatch batch, Vector2 pos, Color color, SpriteEffects effects, float depth = 0f)
        {
            batch.Draw(Frame.Region.Texture, pos, color, effects: effects, depth: depth);
        }

        public void Draw(SpriteBatch batch, Vector2 pos, Color color, SpriteEffects effects, float depthTop, float depthBottom)
        {
            batch.Draw(Frame.Region.Texture, pos, color, 0, Vector2.Zero, effects, depthTop, depthBottom);
        }

        public void Draw(SpriteBatch batch, Vector2 pos, Color color, float angle, Vector2 originOffset, SizeF scale,
            SpriteEffects effects, float depth = 0)
        {
            batch.Draw(Frame.Region.Texture, pos, color, angle, originOffset, effects: effects, depth: depth);
        }

        public void Draw(SpriteBatch batch, Vector2 pos, Color color, float angle, Vector2 originOffset, SizeF scale,
            SpriteEffects effects, float depthTop, float depthBottom)
        {
            batch.Draw(Frame.Region.Texture, pos, color, angle, originOffset, effects, depthTop, depthBottom);
        }

        /// <summary>
        /// Draws only the part of the frame's sub-texture selected by source; how source is
        /// interpreted is left to SpriteBatch.DrawSrc.
        /// </summary>
        public void DrawSrc(SpriteBatch batch, RectangleF source, Vector2 pos, Color color, float depth = 0f)
        {
            batch.DrawSrc(Frame.Region.Texture, source, pos, color, depth: depth);
        }

        public void DrawSrc(SpriteBatch batch, RectangleF source, Vector2 pos, Color color, SpriteEffects effects, float depth = 0f)
        {
            batch.DrawSrc(Frame.Region.Texture, source, pos, color, effects: effects, depth: depth);
        }

        /// <summary>
        /// For frames read from a JSON "source" entry, the region was cut at the animation's base
        /// width and height, so these equal the base size.
        /// </summary>
        public int Width => Frame.Region.Width;
        public int Height => Frame.Region.Height;
    }
}
