/*
 * One drawable sprite frame with its size and six Draw overloads: the first three take a single
 * depth that defaults to 0, the last three take separate top and bottom depths, and each set goes
 * from a plain draw to a draw with effects to a rotated, scaled draw.
 */
using Franca;

namespace RalsaFen.Sprites
{
    public interface ISpriteFrame
    {
        int Width { get; }
        int Height { get; }
        void Draw(SpriteBatch batch, Vector2 pos, Color color, float depth = 0);
        void Draw(SpriteBatch batch, Vector2 pos, Color color, SpriteEffects effects, float depth = 0);
        void Draw(
            SpriteBatch batch,
            Vector2 pos,
            Color color,
            float angle,
            Vector2 originOffset,
            SizeF scale,
            SpriteEffects effects,
            float depth = 0
        );

        /// <summary>
        /// The two-depth overloads have no defaults, so depthTop and depthBottom must both be
        /// passed; two float arguments after the color select this overload.
        /// </summary>
        void Draw(
            SpriteBatch batch,
            Vector2 pos,
            Color color,
            float depthTop,
            float depthBottom
        );

        void Draw(
            SpriteBatch batch,
            Vector2 pos,
            Color color,
            SpriteEffects effects,
            float depthTop,
            float depthBottom
        );

        void Draw(
            SpriteBatch batch,
            Vector2 pos,
            Color color,
            float angle,
            Vector2 originOffset,
            SizeF scale,
            SpriteEffects effects,
            float depthTop,
            float depthBottom
        );
    }
}
