/*
 * Packs textures into one large atlas texture that is laid out as a grid of square cells, each
 * GridSize pixels on a side. TryFit searches for the first free block of cells big enough for an
 * item. Fit checks that block and claims it, then the item's pixels are copied in and the item is
 * pointed at its place in the atlas. Resize swaps in a larger atlas and carries over the pixels,
 * the occupancy grid and every placed item. Used, Free and Total count grid cells, not pixels.
 */
using System;
using System.Collections.Generic;
using Franca;

namespace RalsaFen
{
    public class LargeTextureAtlas<T> where T:IAtlassableTexture
    {
        /// <summary>
        /// Indexed [row, column], that is [y, x] in cells; true marks a cell already taken.
        /// </summary>
        bool[,] occupied;
        List<T> items;

        public LargeTextureAtlas(int textureWidth,int textureHeight,int gridSize)
        {
            if(gridSize<=0||!Calc.IsPowerOfTwo(gridSize))
                throw new ArgumentException("Grid size must be power of two", nameof(gridSize));

            // GridSize has to be set before Resize runs, because Resize checks both dimensions
            // against it.
            GridSize=gridSize;
            items=new List<T>();
            Resize(textureWidth,textureHeight);
        }

        public bool TryFit(T item)
        {
            if(items.Contains(item))
                throw new InvalidOperationException("Texture already present in texture atlas");

            var baseTexture=item.Texture.BaseTexture;
            var rect=item.Texture.Source;

            // Cells needed, rounded up: a source 40 pixels wide on a grid of 16 gives 40/16 = 2.5,
            // so 3 cells.
            var gridWidth=Calc.Ceiling((double)rect.Width/GridSize);
            var gridHeight=Calc.Ceiling((double)rect.Height/GridSize);

            // First fit, scanning the top row first and the leftmost column first; when Fit
            // returns true, the block is already marked occupied.
            for(int y = 0;y<occupied.GetLength(0);y++)
            {
                for(int x = 0;x<occupied.GetLength(1);x++)
                {
                    var fitRect=new Rectangle(x,y,gridWidth,gridHeight);
                    if(Fit(fitRect))
                    {
                        var data=baseTexture.GetPixelData(rect);
                        Atlas.UpdateRegion(data,new Point(x*GridSize,y*GridSize));
                        // The sub-texture keeps the exact source size, so any part of the last
                        // cell row or column that it doesn't cover stays unused.
                        item.Texture=new SubTexture(Atlas,new Rectangle(
                            x*GridSize,y*GridSize,
                            rect.Width,rect.Height
                        ));

                        items.Add(item);
                        return true;
                    }
                }
            }

            // No room: nothing has changed, so the caller can grow the atlas with Resize and try
            // again.
            return false;
        }
        /// <summary>
        /// Returns false without changing anything when the block runs past the grid or touches a
        /// taken cell; only a full pass marks the cells and moves the counters.
        /// </summary>
        bool Fit(Rectangle rect)
        {
            if(rect.Right>occupied.GetLength(1)||rect.Bottom>occupied.GetLength(0))
                return false;

            foreach(var p in rect.Points)
                if(occupied[p.Y,p.X])
                    return false;

            foreach(var p in rect.Points)
                occupied[p.Y,p.X]=true;

            var area=rect.Width*rect.Height;
            Free-=area;
            Used+=area;

            return true;
        }
        public void Resize(int textureWidth,int textureHeight)
        {
            if(textureWidth%GridSize!=0)
                throw new ArgumentException("Texture width must be a multiple of gridSize",nameof(textureWidth));
            if(textureHeight%GridSize!=0)
                throw new ArgumentException("Texture height must be a multiple of gridSize",nameof(textureHeight));

            if(Atlas!=null)
            {
                // Resize can only grow the atlas; asking for the current size returns without
                // creating a new texture.
                if(textureWidth==Atlas.Width&&textureHeight==Atlas.Height)
                    return;
                if(textureWidth<Atlas.Width)
                    throw new ArgumentException("Texture width must be greater than or equal to previous width",nameof(textureWidth));
                if(textureHeight<Atlas.Height)
                    throw new ArgumentException("Texture height must be greater than or equal to previous width",nameof(textureHeight));
            }

            var atlas=new Texture(new Canvas(textureWidth,textureHeight));
            var data=new bool[atlas.Height/GridSize,atlas.Width/GridSize];

            if(Atlas!=null)
            {
                var pixelData=Atlas.GetPixelData();
                atlas.UpdateRegion(pixelData,Point.Zero);

                // The old occupancy is copied into the top-left of the larger grid, which is where
                // the old pixels were placed.
                for(int y = 0;y<occupied.GetLength(0);y++)
                    for(int x = 0;x<occupied.GetLength(1);x++)
                        data[y,x]=occupied[y,x];

                // Placed items are repointed at the new texture with the same source rectangles,
                // because the old atlas is disposed next.
                foreach(var p in items)
                    p.Texture=new SubTexture(atlas,p.Texture.Source);

                Atlas.Dispose();
            }

            Atlas=atlas;
            occupied=data;
            Total=occupied.GetLength(0)*occupied.GetLength(1);
            // Free is recomputed from Used, which carries over unchanged between sizes.
            Free=Total-Used;
        }

        public int GridSize { get; private set; }

        public Texture Atlas { get; private set; }
        public int Used { get; private set; }
        public int Free { get; private set; }
        public int Total { get;private set; }
    }
}
