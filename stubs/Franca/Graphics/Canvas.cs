// Stand-in for the Franca engine's Canvas and CanvasPixelData (written from their callers).
using System;

namespace Franca
{
    /// <summary>The byte order of a pixel in canvas memory.</summary>
    public enum CanvasPixelDataInternalLayout
    {
        RGBA,
        BGRA,
    }

    /// <summary>
    /// A block of RGBA pixels, four bytes each, rows top to bottom.
    /// </summary>
    public class CanvasPixelData
    {
        public CanvasPixelData(int width, int height)
            : this(width, height, new byte[width * height * 4])
        {
        }

        internal CanvasPixelData(int width, int height, byte[] rgba)
        {
            this.Width = width;
            this.Height = height;
            this.Data = rgba;
        }

        /// <summary>How canvas memory orders a pixel's bytes; the stand-in keeps RGBA.</summary>
        public static CanvasPixelDataInternalLayout InternalLayout => CanvasPixelDataInternalLayout.RGBA;

        public int Width { get; }

        public int Height { get; }

        /// <summary>The pixels, four bytes (R, G, B, A) each.</summary>
        internal byte[] Data { get; }

        /// <summary>One channel (0 red, 1 green, 2 blue, 3 alpha) of the pixel at x, y.</summary>
        public byte this[int x, int y, int channel]
        {
            get => this.Data[(y * this.Width + x) * 4 + channel];
            set => this.Data[(y * this.Width + x) * 4 + channel] = value;
        }

        /// <summary>Copies these pixels into the canvas with their top left corner at the point.</summary>
        public void SetPixelData(Canvas canvas, Point at)
        {
            canvas.SetPixelData(this, at);
        }

        /// <summary>Copies the part of src that fits into dst (both RGBA, given by size) at x, y.</summary>
        internal static void Blit(byte[] src, int srcWidth, int srcHeight, byte[] dst, int dstWidth, int dstHeight, int x, int y)
        {
            int left = Math.Max(0, -x);
            int right = Math.Min(srcWidth, dstWidth - x);
            if (right <= left)
                return;
            for (int row = Math.Max(0, -y); row < srcHeight && row + y < dstHeight; row++)
            {
                Buffer.BlockCopy(src, (row * srcWidth + left) * 4, dst, ((row + y) * dstWidth + x + left) * 4, (right - left) * 4);
            }
        }

        /// <summary>Copies the part of an RGBA image inside the rectangle into new pixel data.</summary>
        internal static CanvasPixelData Crop(byte[] src, int srcWidth, int srcHeight, Rectangle area)
        {
            var result = new CanvasPixelData(area.Width, area.Height);
            Blit(src, srcWidth, srcHeight, result.Data, area.Width, area.Height, -area.X, -area.Y);
            return result;
        }
    }

    /// <summary>
    /// An image in memory that pixel data is written to, and textures are made from.
    /// </summary>
    public class Canvas : IDisposable
    {
        public Canvas(int width, int height)
        {
            this.Width = width;
            this.Height = height;
            this.Pixels = new byte[width * height * 4];
        }

        public int Width { get; }

        public int Height { get; }

        internal byte[] Pixels { get; private set; }

        /// <summary>A copy of all the pixels.</summary>
        public CanvasPixelData GetPixelData()
        {
            this.CheckDisposed();
            return new CanvasPixelData(this.Width, this.Height, (byte[])this.Pixels.Clone());
        }

        /// <summary>Copies the pixels in with their top left corner at the point; what falls outside is cut.</summary>
        public void SetPixelData(CanvasPixelData data, Point at)
        {
            this.CheckDisposed();
            CanvasPixelData.Blit(data.Data, data.Width, data.Height, this.Pixels, this.Width, this.Height, at.X, at.Y);
        }

        public void Dispose()
        {
            this.Pixels = null;
        }

        private void CheckDisposed()
        {
            if (this.Pixels == null)
                throw new ObjectDisposedException(nameof(Canvas));
        }
    }
}
