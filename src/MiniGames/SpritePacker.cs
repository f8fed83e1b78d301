/*
 * Packs custom sprite images into one shared atlas texture as shelves. Each row holds slots of one
 * height, 16 or a power of two above it, filled from the left at the first gap wide enough. Add
 * checks the sprite JSON, reserves a slot through AllocRegion, copies the pixels into the backing
 * canvas, uploads that area and stores a named PackedSprite. A missing row makes the atlas taller
 * through AddRow, and a full row makes it wider through EmbiggenTexture. Both rebuild the canvas
 * and texture over a copy of the old pixels, so earlier slots keep their coordinates.
 */
using Franca;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;

namespace RalsaFen.MiniGames {
    public partial class SpritePacker : IDisposable {
        /// <summary>
        /// One shelf, a band of the atlas starting at Y. Rects stays sorted by Left because TryFit
        /// only inserts at the gap it found or appends at the end.
        /// </summary>
        private class Row {
            public int Y;
            public int Width;
            public int Height;

            public List<Rectangle> Rects;

            public Row(int y, int width, int height) {
                Y = y;
                Width = width;
                Height = height;
                Rects = new List<Rectangle>();
            }

            /// <summary>
            /// First fit from the left: checks the gap before each rectangle, then the space after
            /// the last. With slots spanning 0 to 20 and 50 to 70, a width of 30 lands at x 20 and
            /// is inserted second.
            /// </summary>
            public bool TryFit(int w, int h, out Rectangle rect) {
                int prevRight = 0;
                for(int i = 0; i < Rects.Count; i++) {
                    if(Rects[i].Left - prevRight >= w) {
                        rect = new Rectangle(prevRight, Y, w, h);
                        Rects.Insert(i, rect);
                        return true;
                    }
                    prevRight = Rects[i].Right;
                }

                if(Width - prevRight >= w) {
                    rect = new Rectangle(prevRight, Y, w, h);
                    Rects.Add(rect);
                    return true;
                }

                rect = Rectangle.Empty;
                return false;
            }
        }

        private readonly struct Region {
            public readonly Rectangle Rect;
            public readonly string Name;
            public readonly SubTexture Texture;
            public readonly PackedSprite Sprite;

            public Region(Rectangle rect, string name, SubTexture texture, PackedSprite sprite) {
                Rect = rect;
                Name = name;
                Texture = texture;
                Sprite = sprite;
            }
        }

        /// <summary>
        /// Heights of the rows created together on the first allocation, stacked top to bottom in a
        /// 512-wide texture that is 240 pixels tall.
        /// </summary>
        private static readonly int[] initialRows = {
            16, 32, 64, 128
        };

        private const int initialWidth = 512;

        private Canvas canvas;
        private Texture texture;
        private Dictionary<int, Row> rows;
        private Dictionary<string, Region> regions;

        private bool disposedValue;

        public SpritePacker() {
            rows = new Dictionary<int, Row>();
            regions = new Dictionary<string, Region>(StringHelper.CaseInsensitiveComparer);
        }

        /// <summary>
        /// Returns false both for unknown names and for entries holding a null sprite.
        /// </summary>
        public bool TryGetSprite(string name, out PackedSprite sprite) {
            if(regions.TryGetValue(name, out var region)) {
                sprite = region.Sprite;
            }else {
                sprite = null;
            }
            return sprite != null;
        }

        /// <summary>
        /// All JSON checks run before any slot is reserved, so invalid JSON throws without touching
        /// the atlas.
        /// </summary>
        public void Add(BinaryData binary, string name, JVal json) {
            IndexedImage image = new IndexedImage();
            image.Load(binary);

            if(!json.ContainsKey("animations") || !json["animations"].IsArray || json["animations"].Count == 0) {
                throw new ArgumentException("invalid json for custom sprite: \"animations\" key missing, not an array, or empty", nameof(json));
            }

            if(!json.ContainsKey("sizeX") || !json["sizeX"].IsNumber) {
                throw new ArgumentException("invalid json for custom sprite: \"sizeX\" key missing or not a number", nameof(json));
            }

            if(!json.ContainsKey("sizeY") || !json["sizeY"].IsNumber) {
                throw new ArgumentException("invalid json for custom sprite: \"sizeY\" key missing or not a number", nameof(json));
            }

            int sizeX = (int)json["sizeX"];
            int sizeY = (int)json["sizeY"];

            Rectangle outRect = AllocRegion(image.Width, image.Height);
            try {
                canvas.SetPixelData(image.Pixels, new Point(outRect.Left, outRect.Top));
                // Uploads only the image's own size, because a slot is often taller than the
                // image: a 20-pixel-tall image gets a 32-pixel row.
                texture.UpdateRegion(new Rectangle(outRect.Left, outRect.Top, image.Width, image.Height));
                SubTexture subTex = new SubTexture(texture, outRect);

                var anim = new AnimationAtlas();
                anim.Load(subTex, json.Stringify());

                var region = new Region(outRect, name, subTex, new PackedSprite(anim, sizeX, sizeY, image.ResultingPalettes));
                // Reusing a name passes the earlier sprite to Delete before it is replaced.
                if(regions.ContainsKey(region.Name)) {
                    Delete(name);
                }
                regions[region.Name] = region;
            } catch {
                // Returns the reserved slot to its row so the space can be used again, then
                // rethrows.
                if(rows.ContainsKey(outRect.Height)) {
                    rows[outRect.Height].Rects.Remove(outRect);
                }
                throw;
            }
        }

        private Rectangle AllocRegion(int width, int height) {
            //normalize to an allowed height
            int rw = width;
            int rh = NextPowerOfTwo(height);

            if(!rows.TryGetValue(rh, out Row row)) {
                // On an empty packer the first call only builds the four initial rows, which may
                // not include this height, hence the second call. A 200-pixel image needs 256, so
                // a 256 row is appended at y 240 and the atlas becomes 496 tall.
                AddRow(rh);
                if(!rows.ContainsKey(rh)) {
                    AddRow(rh);
                }
                row = rows[rh];
            }

            if(!row.TryFit(rw, rh, out var outRect)) {
                // The last rectangle is the rightmost, so this is the width needed to append. If
                // it ends at 500, a 40-wide image asks for 540, and a 512-wide texture grows to
                // 1024.
                int minWidth = row.Rects.Count > 0 ? row.Rects[row.Rects.Count - 1].Right + rw : rw;

                EmbiggenTexture(minWidth);

                //try again now that the row has more room
                if(!row.TryFit(rw, rh, out outRect)) {
                    //if we still can't fit the rectangle, something is very wrong
                    throw new InvalidProgramException("couldn't fit custom sprite rectangle after embiggening texture");
                }
            }

            return outRect;
        }

        /// <summary>
        /// Grows the width in 512-pixel steps until it reaches the requested width. It copies the
        /// old pixels to the top-left of a new canvas and widens every row so TryFit sees the new
        /// room.
        /// </summary>
        private void EmbiggenTexture(int width) {
            if(texture == null) {
                throw new NullReferenceException($"tried to embiggen custom sprite texture to {width.ToStringInvariant()} but texture was null");
            }

            CanvasPixelData block = canvas.GetPixelData();
            int resultingWidth = texture.Width + initialWidth;
            while(resultingWidth < width) {
                resultingWidth += initialWidth;
            }
            texture.Dispose();
            try {
                canvas.Dispose();
            }catch{}
            canvas = new Canvas(resultingWidth, texture.Height);
            canvas.SetPixelData(block, Point.Zero);
            texture = new Texture(canvas, mipmaps: false, update: false, readable: false);

            //update existing rows to fit the new texture width
            foreach(var row in rows) {
                row.Value.Width = texture.Width;
            }
        }

        /// <summary>
        /// With no texture yet, creates the initial rows. Otherwise it appends one row of the given
        /// height below the existing content, making the atlas that much taller while keeping its
        /// old pixels.
        /// </summary>
        private void AddRow(int height) {
            if(texture == null) {
                int totalHeight = 0;
                for(int i = 0; i < initialRows.Length; i++) {
                    totalHeight += initialRows[i];
                }
                canvas = new Canvas(initialWidth, totalHeight);
                texture = new Texture(canvas, mipmaps: false, update: false, readable: false);
                int y = 0;
                for(int i = 0; i < initialRows.Length; i++) {
                    int h = initialRows[i];
                    rows[h] = new Row(y, texture.Width, h);
                    y += h;
                }
            } else {
                //ok, we need to extend the texture to fit a new height
                //first copy the texture
                CanvasPixelData block = canvas.GetPixelData();

                //get previous height
                int oldHeight = texture.Height;
                int newHeight = texture.Height + height;
                texture.Dispose();
                try {
                    canvas.Dispose();
                }catch {}

                //now recreate canvas with the new height
                canvas = new Canvas(texture.Width, newHeight);

                //and set it to the copied block
                canvas.SetPixelData(block, Point.Zero);

                //and recreate the texture
                texture = new Texture(canvas, mipmaps: false, update: false, readable: false);

                //finally add a new row at the end of the texture
                rows[height] = new Row(oldHeight, texture.Width, height);
            }
        }

        /// <summary>
        /// Returns the smallest of 16, 32, 64 and onward that is at least v: 10 gives 16, 17 gives
        /// 32, and 100 gives 128.
        /// </summary>
        private int NextPowerOfTwo(int v) {
            int n = 16;
            while(v > n) {
                n *= 2;
            }
            return n;
        }

        /// <summary>
        /// Null before the first Add, and replaced by a new object whenever the atlas grows.
        /// </summary>
        public Texture Texture {
            get => texture;
        }

        protected virtual void Dispose(bool disposing) {
            if(!disposedValue) {
                if(disposing) {
                    if(texture != null) {
                        texture.Dispose();
                    }

                    if(canvas != null) {
                        canvas.Dispose();
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose() {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
