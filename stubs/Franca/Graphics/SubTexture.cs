// Stand-in for the Franca engine's SubTexture (written from its callers).
namespace Franca
{
    /// <summary>
    /// A rectangle of a texture. Made without a rectangle, it covers the whole texture, whatever
    /// size that has once loaded.
    /// </summary>
    public class SubTexture
    {
        private readonly Rectangle? source;

        public SubTexture(Texture texture)
        {
            this.BaseTexture = texture;
        }

        public SubTexture(Texture texture, Rectangle source)
        {
            this.BaseTexture = texture;
            this.source = source;
        }

        /// <summary>A rectangle of another sub-texture, given relative to it.</summary>
        public SubTexture(SubTexture texture, Rectangle source)
        {
            var parent = texture.Source;
            this.BaseTexture = texture.BaseTexture;
            this.source = new Rectangle(parent.X + source.X, parent.Y + source.Y, source.Width, source.Height);
        }

        public Texture BaseTexture { get; }

        /// <summary>The rectangle on the base texture.</summary>
        public Rectangle Source => this.source ?? new Rectangle(0, 0, this.BaseTexture.Width, this.BaseTexture.Height);

        public int Width => this.Source.Width;

        public int Height => this.Source.Height;

        public bool Loaded => this.BaseTexture.Loaded;

        /// <summary>The pixels of a rectangle given relative to this sub-texture.</summary>
        public CanvasPixelData GetPixelData(Rectangle area)
        {
            var source = this.Source;
            return this.BaseTexture.GetPixelData(new Rectangle(source.X + area.X, source.Y + area.Y, area.Width, area.Height));
        }

        public static implicit operator SubTexture(Texture texture)
        {
            return texture == null ? null : new SubTexture(texture);
        }
    }
}
