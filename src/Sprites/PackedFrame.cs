/*
 * Presents an animation frame as a sprite frame that can be drawn. Each shorter Draw overload
 * fills in defaults and forwards to an overload with more parameters, ending at the form that
 * takes separate top and bottom depths. Width and Height report the frame's base size.
 */
using Franca;

namespace RalsaFen.Sprites
{
    public partial class PackedFrame : ISpriteFrame
    {
        public Frame<AnimationFrame> Frame;
        public double UnitFrameTime;

        public PackedFrame(Frame<AnimationFrame> frame, double unitFrameTime)
        {
            this.Frame = frame;
            UnitFrameTime = unitFrameTime;
        }

        public void Draw(SpriteBatch batch, Vector2 pos, Color color, float depth = 0)
        {
            // Defaults used by each short overload are no rotation, a zero origin offset, a scale
            // of 1 by 1 and, unless given, no sprite effects.
            Draw(batch, pos, color, 0, Vector2.Zero, new SizeF(1, 1), SpriteEffects.None, depth);
        }

        public void Draw(SpriteBatch batch, Vector2 pos, Color color, float depthTop, float depthBottom)
        {
            Draw(batch, pos, color, 0, Vector2.Zero, new SizeF(1, 1), SpriteEffects.None, depthTop,depthBottom);
        }

        public void Draw(SpriteBatch batch, Vector2 pos, Color color, SpriteEffects effects, float depth = 0)
        {
            Draw(batch, pos, color, 0, Vector2.Zero, new SizeF(1, 1), effects, depth);
        }
        
        public void Draw(SpriteBatch batch, Vector2 pos, Color color, SpriteEffects effects, float depthTop, float depthBottom)
        {
            Draw(batch, pos, color, 0, Vector2.Zero, new SizeF(1, 1), effects, depthTop, depthBottom);
        }


        public void Draw(SpriteBatch batch, Vector2 pos, Color color, float angle, Vector2 originOffset, SizeF scale, SpriteEffects effects, float depth = 0)
        {
            // A single depth is forwarded as both the top and the bottom depth.
            Draw(batch, pos, color, angle, originOffset, scale, effects, depth, depth);
        }

        /// <summary>
        /// Reports the base size whatever scale is passed to Draw.
        /// </summary>
        public int Width => Frame.BaseWidth;

        public int Height => Frame.BaseHeight;
    }
}
