// Stand-in for the Franca engine's SpriteBatch and its modes (a plain device part: it draws nothing, it keeps its state).
using System;

namespace Franca
{
    public enum BatchSortMode
    {
        Default,
        Deferred,
        Instant,
        BackToFront,
        Tiled,
    }

    public enum TextureFilter
    {
        Point,
        Nearest = Point,
        Linear,
    }

    public enum TextureWrap
    {
        Clamp,
        ClampToEdge = Clamp,
        Repeat,
        Wrap = Repeat,
        Color,
        Point,
        Tiled,
    }

    [Flags]
    public enum SpriteEffects
    {
        None = 0,
        FlipHorizontally = 1,
        FlipX = FlipHorizontally,
        FlipVertically = 2,
        FlipY = FlipVertically,
    }

    /// <summary>
    /// Batches sprites between Begin and End. The stand-in draws nothing.
    /// </summary>
    public class SpriteBatch : IDisposable
    {
        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            this.GraphicsDevice = graphicsDevice;
        }

        public GraphicsDevice GraphicsDevice { get; }

        /// <summary>The shader program of the effect that the batch draws with.</summary>
        public string CurrentProgram { get; set; }

        public void Begin(BatchSortMode sortMode = BatchSortMode.Default, TextureFilter filter = TextureFilter.Point, TextureWrap wrap = TextureWrap.Clamp, Effect effect = null)
        {
        }

        public void Begin(TextureFilter filter)
        {
            this.Begin(BatchSortMode.Default, filter);
        }

        public void End()
        {
        }

        public void Draw(SubTexture texture, Vector2 position)
        {
        }

        public void Draw(SubTexture texture, Vector2 position, Color color, float angle = 0f, Vector2 origin = default(Vector2), SpriteEffects effects = SpriteEffects.None, float depth = 0f)
        {
        }

        public void Draw(SubTexture texture, Vector2 position, Color color, SpriteEffects effects, float depth = 0f)
        {
        }

        public void Draw(SubTexture texture, Vector2 position, Color color, float angle, Vector2 origin, SpriteEffects effects, float depthTop, float depthBottom)
        {
        }

        public void Draw(SubTexture texture, RectangleF destination, Color color)
        {
        }

        public void DrawSrc(Texture texture, RectangleF source, Vector2 position)
        {
        }

        public void DrawSrc(Texture texture, RectangleF source, Vector2 position, Color color, float angle = 0f, Vector2 origin = default(Vector2), SpriteEffects effects = SpriteEffects.None, float z = 0f)
        {
        }

        public void DrawSrc(SubTexture texture, RectangleF source, Vector2 position, Color color, SpriteEffects effects = SpriteEffects.None, float depth = 0f)
        {
        }

        public void DrawSrc(SubTexture texture, RectangleF source, Vector2 position, Color color, float angle, Vector2 origin, SpriteEffects effects, float depthTop, float depthBottom)
        {
        }

        public void DrawSrc(SubTexture texture, RectangleF source, RectangleF destination, HdrColors colors, SpriteEffects effects = SpriteEffects.None, float z = 0f)
        {
        }

        public void DrawSrc(SubTexture texture, RectangleF source, RectangleF destination, Color color, float angle, Vector2 origin, SpriteEffects effects, float z)
        {
        }

        public void DrawRectangle(RectangleF rectangle, HdrColors colors, float z = 0f)
        {
        }

        public void Dispose()
        {
        }
    }
}
