// Stand-in for the Franca engine's PNG reader: Franca.Png's PngImage, PngData and PngDataFormat (written from their callers).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using StbImageSharp;

namespace Franca.Png
{
    public enum PngDataFormat
    {
        /// <summary>One byte per pixel, an index into the palette; the palette has alpha.</summary>
        _8BitIndices_Includes_Opacity,
        /// <summary>Four bytes per pixel: red, green, blue, alpha.</summary>
        _32BitRGBA,
    }

    /// <summary>The pixels of a PNG image: palette indices with their palette, or RGBA.</summary>
    public class PngData
    {
        public PngData(PngDataFormat format, int width, int height, byte[] data, Color[] palette)
        {
            this.Format = format;
            this.Width = width;
            this.Height = height;
            this.Data = data;
            this.Palette = palette;
        }

        public PngDataFormat Format { get; }

        public int Width { get; }

        public int Height { get; }

        /// <summary>The pixels, rows top to bottom, in the layout of <see cref="Format"/>.</summary>
        public byte[] Data { get; }

        /// <summary>The palette of indexed data; null for RGBA.</summary>
        public Color[] Palette { get; }

        /// <summary>
        /// The same image as palette indices. RGBA pixels get a palette of their colours in the
        /// order they first appear (every fully transparent pixel being one colour); more than 256
        /// colours cannot be indexed.
        /// </summary>
        public PngData ConvertTo8BitIndices()
        {
            if (this.Format == PngDataFormat._8BitIndices_Includes_Opacity)
                return this;
            var palette = new List<Color>();
            var lookup = new Dictionary<int, byte>();
            var indices = new byte[this.Width * this.Height];
            for (int i = 0; i < indices.Length; i++)
            {
                var color = new Color(this.Data[i * 4], this.Data[i * 4 + 1], this.Data[i * 4 + 2], this.Data[i * 4 + 3]);
                if (color.A == 0)
                    color = Color.Transparent;
                if (!lookup.TryGetValue(color.Packed, out byte index))
                {
                    if (palette.Count == 256)
                        throw new InvalidDataException("The image has more than 256 colours and cannot be indexed");
                    index = (byte)palette.Count;
                    lookup[color.Packed] = index;
                    palette.Add(color);
                }
                indices[i] = index;
            }
            return new PngData(PngDataFormat._8BitIndices_Includes_Opacity, this.Width, this.Height, indices, palette.ToArray());
        }
    }

    /// <summary>Reads PNG files.</summary>
    public static class PngImage
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>
        /// Reads a PNG image from the rest of the stream. Palette images (not interlaced) keep
        /// their indices and palette; any other image is read as RGBA.
        /// </summary>
        public static PngData Read(BinaryReader reader)
        {
            var file = new MemoryStream();
            reader.BaseStream.CopyTo(file);
            var bytes = file.ToArray();
            return ReadIndexed(bytes) ?? ReadRgba(bytes);
        }

        private static PngData ReadRgba(byte[] bytes)
        {
            var image = ImageResult.FromMemory(bytes, ColorComponents.RedGreenBlueAlpha);
            return new PngData(PngDataFormat._32BitRGBA, image.Width, image.Height, image.Data, null);
        }

        /// <summary>The indices and palette of a palette PNG, or null for any other kind.</summary>
        private static PngData ReadIndexed(byte[] bytes)
        {
            if (bytes.Length < 8 || !bytes.AsSpan(0, 8).SequenceEqual(Signature))
                throw new InvalidDataException("Not a PNG file");
            int width = 0, height = 0, bitDepth = 0;
            Color[] palette = null;
            var idat = new MemoryStream();
            int pos = 8;
            while (pos + 8 <= bytes.Length)
            {
                int length = BigEndian(bytes, pos);
                string type = System.Text.Encoding.ASCII.GetString(bytes, pos + 4, 4);
                int data = pos + 8;
                if (length < 0 || data + length > bytes.Length)
                    throw new InvalidDataException("Truncated PNG chunk " + type);
                switch (type)
                {
                    case "IHDR":
                        width = BigEndian(bytes, data);
                        height = BigEndian(bytes, data + 4);
                        bitDepth = bytes[data + 8];
                        // Colour type 3 is a palette; interlaced images are left to the RGBA reader.
                        if (bytes[data + 9] != 3 || bytes[data + 12] != 0)
                            return null;
                        break;
                    case "PLTE":
                        palette = new Color[length / 3];
                        for (int i = 0; i < palette.Length; i++)
                            palette[i] = new Color(bytes[data + i * 3], bytes[data + i * 3 + 1], bytes[data + i * 3 + 2]);
                        break;
                    case "tRNS":
                        for (int i = 0; palette != null && i < length && i < palette.Length; i++)
                            palette[i].A = bytes[data + i];
                        break;
                    case "IDAT":
                        idat.Write(bytes, data, length);
                        break;
                }
                if (type == "IEND")
                    break;
                pos = data + length + 4;
            }
            if (palette == null)
                throw new InvalidDataException("PNG palette image without a palette");

            int stride = (width * bitDepth + 7) / 8;
            var filtered = new MemoryStream();
            idat.Position = 0;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
                z.CopyTo(filtered);
            var raw = filtered.ToArray();
            if (raw.Length < (stride + 1) * height)
                throw new InvalidDataException("Truncated PNG image data");

            var indices = new byte[width * height];
            var previous = new byte[stride];
            var row = new byte[stride];
            for (int y = 0; y < height; y++)
            {
                int filter = raw[y * (stride + 1)];
                Array.Copy(raw, y * (stride + 1) + 1, row, 0, stride);
                Unfilter(filter, row, previous);
                for (int x = 0; x < width; x++)
                {
                    int bit = x * bitDepth;
                    int value = bitDepth == 8 ? row[x] : (row[bit >> 3] >> (8 - bitDepth - (bit & 7))) & ((1 << bitDepth) - 1);
                    indices[y * width + x] = (byte)value;
                }
                var swap = previous;
                previous = row;
                row = swap;
            }
            return new PngData(PngDataFormat._8BitIndices_Includes_Opacity, width, height, indices, palette);
        }

        /// <summary>Undoes a scanline's filter (one byte per pixel step, as palette images have).</summary>
        private static void Unfilter(int filter, byte[] row, byte[] previous)
        {
            for (int i = 0; i < row.Length; i++)
            {
                int left = i > 0 ? row[i - 1] : 0;
                int up = previous[i];
                int upLeft = i > 0 ? previous[i - 1] : 0;
                int add;
                switch (filter)
                {
                    case 0: add = 0; break;
                    case 1: add = left; break;
                    case 2: add = up; break;
                    case 3: add = (left + up) / 2; break;
                    case 4:
                        int p = left + up - upLeft;
                        int pa = Math.Abs(p - left), pb = Math.Abs(p - up), pc = Math.Abs(p - upLeft);
                        add = pa <= pb && pa <= pc ? left : (pb <= pc ? up : upLeft);
                        break;
                    default: throw new InvalidDataException("Unknown PNG filter " + filter);
                }
                row[i] = (byte)(row[i] + add);
            }
        }

        private static int BigEndian(byte[] bytes, int at)
        {
            return (bytes[at] << 24) | (bytes[at + 1] << 16) | (bytes[at + 2] << 8) | bytes[at + 3];
        }
    }
}
