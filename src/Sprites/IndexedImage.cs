/*
 * Loads a PNG as palette-indexed pixel data, either asynchronously from a content file or
 * synchronously from in-memory binary data. Both paths convert the image to 8-bit indices with
 * opacity when needed. Palette then produces the pixel data and the palettes found in the image.
 * The asset counts as loaded only once pixels exist and the shared Palette state is not dirty, and
 * FinalizeContent raises OnLoad only then.
 */
using System;
using Franca;
using Franca.Png;

namespace RalsaFen.Sprites
{
    /// <summary>
    /// An image asset whose pixels are stored as palette indices.
    /// </summary>
    public class IndexedImage : IAsset
    {
        private PngData data;
        private CanvasPixelData pixels;
        private string file;

        public IndexedImage()
        {
        }

        public bool Ready => Loaded;

        /// <summary>
        /// Depends on shared Palette state, so an image whose pixels have arrived still reports not
        /// loaded while the palette is dirty.
        /// </summary>
        public bool Loaded => pixels != null && !Palette.IsDirty;

        public string Name { get; protected set; }

        public event AssetLoadedHandler OnLoad;

        public Palette[] ResultingPalettes { get; private set; }

        public void Load(ContentManager content, string file, string name, params object[] args)
        {
            // Stores the path relative to the content root; the +1 skips the separator, so root
            // "Content" and file "Content/a.png" give "a.png".
            this.file = file.Substring(content.ContentRoot.Length + 1);

            Name = name;
            File.Load<PngData>(file, f =>
            {
                data = ((FileResult<PngData>)f).Value;

                if (data.Format != PngDataFormat._8BitIndices_Includes_Opacity)
                    data = data.ConvertTo8BitIndices();
                pixels = Palette.GetTextureData(data, out var resultingPalettes);
                ResultingPalettes = resultingPalettes;
            });
        }

        public void Load(BinaryData binary)
        {
            file = "BinaryData " + GetHashCode().ToStringInvariant();

            Name = file;

            using (var stream = new BinDataStreamReader(new BinaryStream(binary)))
            {
                var raw_data = PngImage.Read(stream);
                if (raw_data.Format != PngDataFormat._8BitIndices_Includes_Opacity)
                    raw_data = raw_data.ConvertTo8BitIndices();
                pixels = Palette.GetTextureData(raw_data, out var resultingPalettes);
                ResultingPalettes = resultingPalettes;
            }
        }

        public void FinalizeContent()
        {
            if (Loaded)
            {
                OnLoad?.Invoke(this);
            }
        }


        public CanvasPixelData Pixels => pixels;

        /// <summary>The width of the texture source, if loaded.</summary>
        public int Width => pixels?.Width ?? 0;

        /// <summary>The height of the texture source, if loaded.</summary>
        public int Height => pixels?.Height ?? 0;

        /// <summary>The loaded filename of the texture file used.</summary>
        public string Filename => file;
    }
}
