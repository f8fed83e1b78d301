/*
 * Describes a tile's slope by the heights at its left and right edges and derives which side is
 * higher. GetTilesetSlopes reads those heights from the "heightLeft" and "heightRight" tile
 * properties into the tileset and keeps a running maximum of height differences.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaFen.Maps
{
    public readonly struct SlopeInfo
    {
        public readonly float Left;
        public readonly float Right;
        public readonly SlopeDir UpDirection;
        /// <summary>
        /// The largest absolute difference between left and right heights seen across every call to
        /// GetTilesetSlopes; it only grows and is shared by all tilesets.
        /// </summary>
        public static double MaxGradient
        {
            get;
            private set;
        }

        public SlopeInfo(float left, float right)
        {
            Left = left;
            Right = right;
            // UpDirection names the higher side; equal heights give Neither.
            if (Left > Right)
            {
                UpDirection = SlopeDir.Left;
            }
            else if (Right > Left)
            {
                UpDirection = SlopeDir.Right;
            }
            else
            {
                UpDirection = SlopeDir.Neither;
            }
        }

        public override string ToString()
        {
            return $"Slope({Left}f, {Right}f)";
        }

        /// <summary>
        /// Heights of 0 on both sides count as no slope, even when the tile had both properties set
        /// to 0.
        /// </summary>
        public bool IsSlope => Left != 0.0f || Right != 0.0f;

        public static void GetTilesetSlopes(Tileset tileset, JVal json, List<TiledTileEntry> tileProps)
        {
            // This part only applies to image tilesets, since object tilesets have no concept of properties.
            if (!tileset.IsObjectTileset)
            {
                foreach (var tile in tileProps)
                {
                    JVal leftProp = JValLegacyExtensions.Get(tile.Props, "heightLeft", true);
                    JVal rightProp = JValLegacyExtensions.Get(tile.Props, "heightRight", true);
                    // One numeric property is enough; the missing side becomes 0. With heightLeft
                    // 8 alone the tile gets Slope(8f, 0f), UpDirection Left, and MaxGradient
                    // becomes at least 8.
                    if (leftProp.IsNumber || rightProp.IsNumber)
                    {
                        float slopeHeightLeft = leftProp.IsNumber ? (float)leftProp : 0.0f;
                        float slopeHeightRight = rightProp.IsNumber ? (float)rightProp : 0.0f;
                        MaxGradient = Math.Max(Math.Max(slopeHeightLeft - slopeHeightRight, slopeHeightRight - slopeHeightLeft), MaxGradient);
                        tileset[tile.ID].Slope = new SlopeInfo(slopeHeightLeft, slopeHeightRight);
                    }
                }
            }
        }
    }
}
