// Stand-in for the Franca engine's RectanglePacker (written from its callers).
using System;
using System.Collections.Generic;

namespace Franca
{
    /// <summary>
    /// Places rectangles side by side without overlap in an area.
    /// </summary>
    public class RectanglePacker
    {
        private RectanglePacker(Size size, List<Rectangle> items)
        {
            this.Size = size;
            this.Items = items;
        }

        /// <summary>The area the rectangles were placed in.</summary>
        public Size Size { get; }

        /// <summary>The placed rectangles, in the order given.</summary>
        public List<Rectangle> Items { get; }

        /// <summary>
        /// Packs the rectangles' sizes into the smallest area whose sides are powers of two (the
        /// wider of two equal areas first): tallest first, in rows from the top left.
        /// </summary>
        public static RectanglePacker FitLowestPowerOf2(List<Rectangle> rectangles)
        {
            long area = 0;
            int maxWidth = 1, maxHeight = 1;
            foreach (var r in rectangles)
            {
                area += (long)r.Width * r.Height;
                maxWidth = Math.Max(maxWidth, r.Width);
                maxHeight = Math.Max(maxHeight, r.Height);
            }
            var order = new List<int>();
            for (int i = 0; i < rectangles.Count; i++)
                order.Add(i);
            order.Sort((a, b) =>
            {
                int c = rectangles[b].Height.CompareTo(rectangles[a].Height);
                if (c == 0)
                    c = rectangles[b].Width.CompareTo(rectangles[a].Width);
                return c != 0 ? c : a.CompareTo(b);
            });

            for (int exponent = 0; exponent < 31; exponent++)
            {
                // Every width by height of 2^exponent pixels, widest first.
                for (int widthExp = exponent; widthExp >= 0; widthExp--)
                {
                    int width = 1 << widthExp;
                    int height = 1 << (exponent - widthExp);
                    if (width < maxWidth || height < maxHeight || (long)width * height < area)
                        continue;
                    var placed = TryPack(rectangles, order, width, height);
                    if (placed != null)
                        return new RectanglePacker(new Size(width, height), placed);
                }
            }
            throw new ArgumentException("The rectangles do not fit in any power of two size", nameof(rectangles));
        }

        private static List<Rectangle> TryPack(List<Rectangle> rectangles, List<int> order, int width, int height)
        {
            var placed = new Rectangle[rectangles.Count];
            int x = 0, y = 0, rowHeight = 0;
            foreach (int i in order)
            {
                var r = rectangles[i];
                if (x + r.Width > width)
                {
                    y += rowHeight;
                    x = 0;
                    rowHeight = 0;
                }
                if (y + r.Height > height)
                    return null;
                placed[i] = new Rectangle(x, y, r.Width, r.Height);
                x += r.Width;
                rowHeight = Math.Max(rowHeight, r.Height);
            }
            return new List<Rectangle>(placed);
        }
    }
}
