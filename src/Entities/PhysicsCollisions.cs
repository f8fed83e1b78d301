/*
 * PhysicsCollisions supplies the solid blocks that overlap a volume; a caller configures it with
 * SetProps and then walks it with foreach. In top-down mode it yields blocking-layer tiles on the
 * row at depth, plus height-map columns. In side mode it yields an optional water-walk block, then
 * map tiles filtered by passability, then the physics volumes of blocking entities. A single
 * iterator is created lazily and shared by every foreach: it never finishes, but instead yields a
 * null sentinel that ends the current pass and then loops back to the start.
 */
using System.Collections;
using System.Collections.Generic;
using Franca;
using RalsaFen.Maps;

namespace RalsaFen.Entities
{
    public class PhysicsCollisions : IEnumerable<PhysicsBlock>
    {
        bool topdown;
        List<MapLayer> blockingLayers;

        /// <summary>
        /// This list is refilled by Map.GetBlocksInVolume on each pass and is kept to avoid
        /// allocating a new list per query.
        /// </summary>
        List<PhysicsBlock> getCollisionsResults = new List<PhysicsBlock>();
        List<Entity> blockEntities;

        MapInstance map;
        Rectangle volume;
        float depth;
        bool excludeEntities;
        Entity physicsTarget;
        bool isPlayer;
        float waterWalkX, waterWalkY;
        double? topdownHeight;

        IEnumerator<PhysicsBlock?> enumerator;
        /// <summary>
        /// GetEnumerator sets this flag. The iterator checks it after every yield and jumps back to
        /// the start when it is set, so beginning a new foreach abandons any pass still in
        /// progress.
        /// </summary>
        bool reset;

        bool isProjectilePassable;

        public void SetProps(bool topdown, Entity physicsTarget, bool isPlayer, bool isProjectilePassable, List<MapLayer> blockingLayers, List<Entity> blockEntities, MapInstance map,
            Rectangle volume, float depth, bool excludeEntities = false, float waterWalkX = 0, float waterWalkY = 0, double? topdownHeight = null)
        {
            this.topdown = topdown;
            this.physicsTarget = physicsTarget;
            this.isPlayer = isPlayer;
            this.blockingLayers = blockingLayers;
            this.blockEntities = blockEntities;
            this.map = map;
            this.volume = volume;
            this.depth = depth;
            this.excludeEntities = excludeEntities;
            this.waterWalkX = waterWalkX;
            this.waterWalkY = waterWalkY;
            this.topdownHeight = topdownHeight;

            this.isProjectilePassable = isProjectilePassable;
        }

        public Enumerator GetEnumerator()
        {
            // Only one pass can be live at a time, because every Enumerator wraps this same
            // iterator.
            this.enumerator = this.enumerator ?? Enumerate().GetEnumerator();
            this.reset = true;

            return new Enumerator(this.enumerator);
        }

        IEnumerator<PhysicsBlock> IEnumerable<PhysicsBlock>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerable<PhysicsBlock?> Enumerate()
        {
        nothing:

            if (reset)
            {
                // Clearing the flag here lets the restarted pass run to the end instead of
                // restarting again at its first yield.
                reset = false;
            }

            if (this.topdown)
            {
                int y = Calc.Floor(depth);

                for (int k = 0; k < this.blockingLayers.Count; k++)
                {
                    MapLayer layer = this.blockingLayers[k];

                    for (int x = this.volume.Left; x < this.volume.Right; x++)
                    {
                        TileID tileId;

                        // Tiles with the default ID are skipped. A solid tile becomes a 1-wide
                        // block whose second coordinate is depth − 65535 and whose extent is 65535
                        // × 2 = 131070, so it reaches past the depth on both sides.
                        if (layer.Area.Contains(x, y) && (tileId = layer.Tiles[x - layer.Area.Left, y - layer.Area.Top].ID) != default)
                        {
                            yield return new PhysicsBlock(layer, x, this.depth - 65535, tileId, 1, 65535 * 2);
                        }

                        if (reset)
                        {
                            goto nothing;
                        }
                    }
                }

                for (int x = this.volume.Left; x < this.volume.Right; x++)
                {
                    float tileHeight = map.GetHeight(x, y);

                    // Columns no higher than topdownHeight are passable: with topdownHeight 2,
                    // ground of height 1.5 is skipped and ground of height 3 yields a block at
                    // depth − 3.
                    if (topdownHeight.HasValue && tileHeight <= topdownHeight.Value)
                    {
                        continue;
                    }

                    yield return new PhysicsBlock(null, x, this.depth - tileHeight, TileID.EntityID, 1, 65535);

                    if (reset)
                    {
                        goto nothing;
                    }
                }
            }
            else
            {
                // A water-walk block is yielded only when either coordinate is non-zero, so (0, 0)
                // cannot be used as a water-walk position.
                if (this.waterWalkX != 0f || this.waterWalkY != 0f)
                {
                    yield return new PhysicsBlock(null, this.waterWalkX, this.waterWalkY, TileID.EntityID, 1, 1);

                    if (reset)
                    {
                        goto nothing;
                    }
                }

                Map.GetBlocksInVolume(this.map, this.volume, this.blockingLayers, ref getCollisionsResults);

                // isPlayer is tested first, so isProjectilePassable has no effect for a player;
                // callers that set neither get every block unfiltered.
                if (isPlayer)
                {
                    foreach (var block in getCollisionsResults)
                    {
                        TileInfo tile = Physics.GetTileInfo(this.map, block.TileID, block.EntityID);

                        if (!tile.PlayerPassable)
                        {
                            yield return block;
                        }

                        // The goto leaves the foreach over getCollisionsResults before the
                        // restarted pass refills that list.
                        if (reset)
                        {
                            goto nothing;
                        }
                    }
                }
                else if (isProjectilePassable)
                {
                    foreach (var block in getCollisionsResults)
                    {
                        TileInfo tile = Physics.GetTileInfo(this.map, block.TileID, block.EntityID);

                        if (!tile.ProjectilePassable)
                        {
                            yield return block;
                        }

                        if (reset)
                        {
                            goto nothing;
                        }
                    }
                }
                else
                {
                    foreach (var block in getCollisionsResults)
                    {
                        yield return block;

                        if (reset)
                        {
                            goto nothing;
                        }
                    }
                }

                for (int i = 0; i < this.blockEntities.Count; i++)
                {
                    Entity blockEntity = this.blockEntities[i];

                    if (blockEntity.Sprite == null)
                    {
                        continue;
                    }

                    RectangleF bound = blockEntity.GetPhysicsVolume(this.physicsTarget);

                    // An empty volume turns off the overlap test, so every blocking entity that
                    // has a sprite is yielded.
                    if (this.volume != Rectangle.Empty)
                    {
                        if (!bound.Intersects(this.volume))
                        {
                            continue;
                        }
                    }

                    int width = (int)bound.Width;
                    int height = (int)bound.Height;

                    // Whole-number volumes are split into unit blocks that carry i, the entity's
                    // index in blockEntities; a 2 × 3 volume yields six 1 × 1 blocks. A volume
                    // with any fractional side, such as a Crane's 2 × 0.375 strip, yields one
                    // block of the exact size.
                    if (width == bound.Width && height == bound.Height)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++)
                            {
                                yield return new PhysicsBlock((float)(bound.Left + x), (float)(bound.Top + y), i, 1, 1);

                                if (reset)
                                {
                                    goto nothing;
                                }
                            }
                        }
                    }
                    else
                    {
                        yield return new PhysicsBlock((float)bound.Left, (float)bound.Top, i, (float)bound.Width, (float)bound.Height);

                        if (reset)
                        {
                            goto nothing;
                        }
                    }
                }
            }

            // The null sentinel ends the caller's foreach. The next pass then starts from the top
            // and uses whatever SetProps last set.
            yield return default;
            goto nothing;
        }

        public struct Enumerator : IEnumerator<PhysicsBlock>
        {
            IEnumerator<PhysicsBlock?> enumerator;
            PhysicsBlock current;

            public Enumerator(IEnumerator<PhysicsBlock?> enumerator)
            {
                this.enumerator = enumerator;
                this.current = default;
            }

            public bool MoveNext()
            {
                // The shared iterator only ends a pass by yielding null, so a real end of the
                // sequence is treated as an error.
                if (!this.enumerator.MoveNext())
                {
                    throw new System.InvalidOperationException($"PhysicsCollisions underlying enumerator should never end");
                }

                if (this.enumerator.Current.HasValue)
                {
                    this.current = this.enumerator.Current.Value;
                    return true;
                }
                else
                {
                    this.current = default;
                    return false;
                }
            }

            public PhysicsBlock Current => current;
            object IEnumerator.Current => Current;
            /// <summary>
            /// Dispose does nothing, so the cleanup at the end of a foreach leaves the shared
            /// iterator alive for the next GetEnumerator.
            /// </summary>
            public void Dispose()
            {
            }

            public void Reset()
            {
                throw new System.NotSupportedException();
            }
        }
    }
}
