// Stand-in for the Franca engine's Texture (written from its callers; pixels are decoded with StbImageSharp and kept in memory).
using System;
using Franca.Collections;
using StbImageSharp;

namespace Franca
{
    /// <summary>
    /// An image the graphics device can draw. The stand-in keeps its pixels in memory (RGBA), read
    /// from an image file (PNG, TGA, JPG, GIF...), a canvas or pixel data.
    /// </summary>
    public class Texture : IAsset, IDisposable
    {
        private byte[] pixels;
        private Canvas canvas;

        /// <summary>An empty texture that <see cref="Load"/> fills.</summary>
        public Texture()
        {
        }

        public Texture(int width, int height, bool mipmaps)
        {
            this.SetPixels(width, height, new byte[width * height * 4]);
            this.CanRead = true;
        }

        /// <summary>A texture of the canvas's pixels; <see cref="UpdateRegion(Rectangle)"/> copies them again.</summary>
        public Texture(Canvas canvas, bool mipmaps = false, bool update = false, bool readable = false)
        {
            this.canvas = canvas;
            this.SetPixels(canvas.Width, canvas.Height, (byte[])canvas.Pixels.Clone());
            this.CanRead = readable;
        }

        public Texture(CanvasPixelData data, bool mipmaps, bool update)
        {
            this.SetPixels(data.Width, data.Height, (byte[])data.Data.Clone());
            this.CanRead = true;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>Whether the texture was made to have its pixels read back.</summary>
        public bool CanRead { get; private set; }

        public bool Loaded { get; private set; }

        public event AssetLoadedHandler OnLoad;

        /// <summary>Decodes the image file.</summary>
        public void Load(ContentManager content, string file, string name, params object[] args)
        {
            var image = ImageResult.FromMemory(System.IO.File.ReadAllBytes(file), ColorComponents.RedGreenBlueAlpha);
            this.SetPixels(image.Width, image.Height, image.Data);
            this.CanRead = true;
        }

        public void FinalizeContent()
        {
            this.OnLoad?.Invoke(this);
            this.OnLoad = null;
        }

        /// <summary>A copy of all the pixels.</summary>
        public CanvasPixelData GetPixelData()
        {
            return new CanvasPixelData(this.Width, this.Height, (byte[])this.pixels.Clone());
        }

        /// <summary>A copy of the pixels inside the rectangle.</summary>
        public CanvasPixelData GetPixelData(Rectangle area)
        {
            return CanvasPixelData.Crop(this.pixels, this.Width, this.Height, area);
        }

        /// <summary>Copies the pixel data in with its top left corner at the point.</summary>
        public void UpdateRegion(CanvasPixelData data, Point at)
        {
            CanvasPixelData.Blit(data.Data, data.Width, data.Height, this.pixels, this.Width, this.Height, at.X, at.Y);
        }

        /// <summary>Copies the area again from the canvas the texture was made from.</summary>
        public void UpdateRegion(Rectangle area)
        {
            if (this.canvas == null || this.canvas.Pixels == null)
                return;
            var data = CanvasPixelData.Crop(this.canvas.Pixels, this.canvas.Width, this.canvas.Height, area);
            this.UpdateRegion(data, area.Location);
        }

        /// <summary>Copies tightly packed pixels (laid out as <see cref="CanvasPixelData.InternalLayout"/>) into the area.</summary>
        public void UpdateRegion(ByteArray data, int x, int y, int width, int height)
        {
            var bytes = (byte[])data.UnderlyingObject;
            var block = new CanvasPixelData(width, height);
            Buffer.BlockCopy(bytes, 0, block.Data, 0, width * height * 4);
            this.UpdateRegion(block, new Point(x, y));
        }

        public void Dispose()
        {
            // The size stays readable after disposal.
            this.pixels = null;
            this.canvas = null;
        }

        protected void SetPixels(int width, int height, byte[] rgba)
        {
            this.Width = width;
            this.Height = height;
            this.pixels = rgba;
            this.Loaded = true;
        }
    }
}
