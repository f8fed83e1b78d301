/*
 * Lets drawing code write batch.Draw(frame, ...) for any ISpriteFrame. Each overload is forwarded
 * unchanged to the frame's own Draw method, with the batch as the first argument. The overloads
 * mirror the single-depth and depthTop/depthBottom forms, with and without effects, rotation,
 * origin and scale.
 */
using Franca;

namespace RalsaFen.Sprites
{
    public static class ISpriteFrameExtensions
    {
        public static void Draw(this SpriteBatch batch, ISpriteFrame frame, Vector2 pos, Color color, float depth = 0f) => frame.Draw(batch, pos, color, depth);

        public static void Draw(this SpriteBatch batch, ISpriteFrame frame, Vector2 pos, Color color, SpriteEffects effects, float depth = 0f) => frame.Draw(batch, pos, color, effects, depth);

        public static void Draw(this SpriteBatch batch, ISpriteFrame frame, Vector2 pos, Color color, float angle, Vector2 originOffset, SizeF scale,
            SpriteEffects effects, float depth = 0) => frame.Draw(batch, pos, color, angle, originOffset, scale, effects, depth);

        /// <summary>
        /// The forms taking depthTop and depthBottom have no defaults, so callers must supply both
        /// depths.
        /// </summary>
        public static void Draw(this SpriteBatch batch, ISpriteFrame frame, Vector2 pos, Color color, float depthTop, float depthBottom) => frame.Draw(batch, pos, color, depthTop, depthBottom);
        public static void Draw(this SpriteBatch batch, ISpriteFrame frame, Vector2 pos, Color color, SpriteEffects effects, float depthTop, float depthBottom) => frame.Draw(batch, pos, color, effects, depthTop, depthBottom);
        public static void Draw(this SpriteBatch batch, ISpriteFrame frame, Vector2 pos, Color color, float angle, Vector2 originOffset, SizeF scale,
            SpriteEffects effects, float depthTop, float depthBottom) => frame.Draw(batch, pos, color, angle, originOffset, scale, effects, depthTop, depthBottom);
    }
}
