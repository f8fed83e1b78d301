/*
 * Draws one frame of a tile map from the camera's view, then optionally a prompt and heads-up
 * display layer and debug overlays. Render computes the visible tile window from the camera scroll
 * and sorts entities into draw-order buckets and map layers into background, block and foreground
 * groups. It then draws background, block layers, entity passes, particles and foreground layers,
 * back to front. DrawLayers turns each screen tile into a layer sample and asks a struct depth
 * provider for its depth. On maps with lighting, a stencil pass first stamps light masks around
 * light-emitting entities, and each tile group is drawn twice under opposite stencil tests, with
 * different tileset offsets. Map, Background and Camera are per-renderer state that must be set
 * before Render, which does nothing while Map is null.
 */
using Franca;
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaFen.Maps;
using RalsaFen.Entities;
using RalsaFen.Sprites;
using RalsaFen.Particles;

namespace RalsaFen
{
    /// <summary>
    /// Handles drawing of the map layers, entities, particles and heads-up display
    /// </summary>
    public class GameRenderer
    {
        #region Interfaces
        /// <summary>
        /// Supplies the top and bottom depth for one tile of a layer. It is implemented only by
        /// structs so DrawLayers&lt;TDepthProvider&gt; can call it through a struct-constrained
        /// generic parameter, which avoids boxing and lets each implementation be specialised.
        /// </summary>
        private interface IDepthProvider
        {
            Depth GetDepth(MapInstance map, int tileX, int tileY, ushort layerID);
        }
        #endregion
        #region Structs
        /// <summary>
        /// Pair of depth values handed to DrawSrc as the tile's top and bottom depth.
        /// default(Depth) leaves both at 0, which is what foreground layers get.
        /// </summary>
        private readonly struct Depth
        {
            public readonly float Top;
            public readonly float Bottom;

            /// <summary>
            /// Flat depth: Top and Bottom are equal.
            /// </summary>
            public Depth(float depth)
            {
                this.Top = depth;
                this.Bottom = depth;
            }

            public Depth(float top, float bottom)
            {
                this.Top = top;
                this.Bottom = bottom;
            }
        }
        /// <summary>
        /// Returns the same depth for every tile, whatever the map or position. RenderBg constructs
        /// it with 1.0f, while side-view maps in DrawLayers pass default(DepthSideView), so their
        /// depth is 0.
        /// </summary>
        private readonly struct DepthSideView : IDepthProvider
        {
            private readonly float depth;

            public DepthSideView(float depth)
            {
                this.depth = depth;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public Depth GetDepth(MapInstance map, int tileX, int tileY, ushort layerID)
            {
                return new Depth(this.depth);
            }
        }

        /// <summary>
        /// Derives tile depth from the map's per-tile heights and the parent map's height layer,
        /// giving tiles a taller top where the row above is higher.
        /// </summary>
        private readonly struct DepthTopdown : IDepthProvider
        {
            /// <summary>
            /// Depth for height 0, used for tiles that fall outside the map.
            /// </summary>
            private static readonly Depth defaultDepth = new Depth(Core.MapHeightToDepth(0));

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public Depth GetDepth(MapInstance map, int tileX, int tileY, ushort layerID)
            {
                // Columns outside 0..Width-1 and rows at or past Height return the height-0 depth
                // without reading either height array.
                if (((tileX < 0) || (tileX >= map.Width)) || (tileY >= map.Height))
                {
                    return defaultDepth;
                }
                // A height-layer entry with a positive TargetLayerID overrides the tile height for
                // layers whose ID is below the target; those layers get the flat HeightUnder
                // depth. Example: TargetLayerID 3 gives layer 1 HeightUnder, while layer 3 or
                // higher falls through to the tile heights below.
                if (map.Parent.HeightLayer[tileX, tileY].TargetLayerID > 0)
                {
                    HeightLayerEntry entry = map.Parent.HeightLayer[tileX, tileY];
                    if (layerID < entry.TargetLayerID)
                    {
                        return new Depth(Core.MapHeightToDepth(entry.HeightUnder));
                    }
                }
                // Row 0 has no row above it, so top and bottom both come from the tile's own
                // height.
                if (tileY == 0)
                {
                    return new Depth(Core.MapHeightToDepth(map.TileHeights[tileX, tileY]));
                }
                short currentHeight = map.TileHeights[tileX, tileY];
                // Top uses the higher of this tile and the tile above, Bottom uses this tile
                // alone. Example: above 4, current 2 gives Top = MapHeightToDepth(4) and Bottom =
                // MapHeightToDepth(2); above 1, current 3 gives both from 3.
                return new Depth(Core.MapHeightToDepth(Math.Max(map.TileHeights[tileX, tileY - 1], currentHeight)), Core.MapHeightToDepth(currentHeight));
            }
        }
        #endregion
        #region Member Variables
        /// <summary>
        /// Extra tiles drawn on each side of layers with a nonzero offset. The same constant is
        /// also subtracted in every destination calculation, where it cancels the two-tile margin
        /// that GetScreenTiles puts before the first visible tile. Both values must stay equal, or
        /// every tile and light shifts on screen.
        /// </summary>
        private const int MovingTileLayerPadding = 2;

        /// <summary>
        /// Current map instance. Render returns immediately while it is null.
        /// </summary>
        private MapInstance map;
        /// <summary>
        /// Optional parallax map drawn behind everything by RenderBg. Null skips it.
        /// </summary>
        private Map background;
        private Camera camera;
        /// <summary>
        /// Copied from map.HasLighting at the start of each Render and used to gate every stencil
        /// pass.
        /// </summary>
        private bool applyMask;

        /// <summary>
        /// The three layer groups are cleared and refilled on every Render from map.ActiveLayers.
        /// </summary>
        private List<MapLayer> backgroundLayers;
        private List<MapLayer> blockLayers;
        private List<MapLayer> foregroundLayers;
        /// <summary>
        /// Reused one-element list, so RenderBg can send each background layer through DrawLayers
        /// on its own with its own scroll. It is allocated on first use.
        /// </summary>
        private List<MapLayer> singleLayer;

        /// <summary>
        /// Entity buckets are cleared and refilled each Render. An entity whose DrawOrder has
        /// several flags set sits in several buckets and is rendered once per matching pass.
        /// </summary>
        private List<Entity> entitiesUnderBlocks;
        private List<Entity> entitiesBeforeEntities;
        private List<Entity> entitiesDefault;
        private List<Entity> entitiesBeforePlayer;
        private List<Entity> entitiesPlayer;
        private List<Entity> entitiesForeground;

        /// <summary>
        /// Created lazily in Render, which sets its frame from Coin.GetCoinFrame each frame.
        /// GetCoinFrame reads it for both coin tiles and the HUD coin icon.
        /// </summary>
        private Sprites.AnimState coinAnimState;
        /// <summary>
        /// Created lazily and advanced by Coin.UpdateCoinFrame only while the ticket counter is
        /// shown (Tickets &gt;= 0).
        /// </summary>
        private Sprites.AnimState ticketAnimState;
        /// <summary>
        /// Passed to GetStanding for the drop-shadow sprite frame.
        /// </summary>
        private Sprites.AnimState dropshadowAnimState = new Sprites.AnimState();

        /// <summary>
        /// Recomputed on every Render that draws the UI with a living player.
        /// </summary>
        private bool interactPrompt;
        /// <summary>
        /// The last enter prompt's text, prompt and real time are kept across frames. The hint
        /// therefore stays on screen until lastEnterPromptTime + Timeout passes Time.Real, even
        /// after no entity offers a prompt.
        /// </summary>
        private string lastEnterPromptText;
        private EnterPrompt lastEnterPrompt;
        private TimeSpan lastEnterPromptTime;

        /// <summary>
        /// The enter and interact texts are run through StringMacros.ProcessBinds when drawn, which
        /// handles their [[...]] bind markup.
        /// </summary>
        [Franca.Localization.LocalizableAttribute(false, "Button hint shown when player can enter somewhere like a door or well by pressing up")]
        public static string EnterUpText = "[[UP]]Enter";
        [Franca.Localization.LocalizableAttribute(false, "Button hint shown when player can enter somewhere like a door or well by pressing left")]
        public static string EnterLeftText = "[[LEFT]]Enter";
        [Franca.Localization.LocalizableAttribute(false, "Button hint shown when player can enter somewhere like a door or well by pressing down")]
        public static string EnterDownText = "[[DOWN]]Enter";
        [Franca.Localization.LocalizableAttribute(false, "Button hint shown when player can enter somewhere like a door or well by pressing right")]
        public static string EnterRightText = "[[RIGHT]]Enter";
        [Franca.Localization.LocalizableAttribute(false, "Button hint for interacting with NPCs (talking) or signs (reading)")]
        public static string InteractHintText = "[[INTERACT]]Interact";
        /// <summary>
        /// {0} is filled with StringMacros.GetDPadText() through StringCache.Format. This text is
        /// not passed through ProcessBinds.
        /// </summary>
        [Franca.Localization.LocalizableAttribute(false, "Hint for how to fly a cloud around using arrow keys or dpad")]
        public static string FlyDefaultText = "{0}Fly";
        /// <summary>
        /// Used when GetDPadText returns null.
        /// </summary>
        [Franca.Localization.LocalizableAttribute(false, "Hint for how to fly a cloud when movement is bound to non-arrows/dpad")]
        public static string FlyFallbackText = "Move to fly";
        #endregion

        /// <summary>
        /// The camera gets a back-reference to this renderer. Tickets and TicketScore start at -1,
        /// which hides the ticket counter and score in the HUD. The particle predicate starts as
        /// RenderParticlesDefault, which accepts every particle.
        /// </summary>
        public GameRenderer()
        {
            this.camera = new Camera(this);
            this.backgroundLayers = new List<MapLayer>();
            this.blockLayers = new List<MapLayer>();
            this.foregroundLayers = new List<MapLayer>();

            this.entitiesUnderBlocks = new List<Entity>();
            this.entitiesBeforeEntities = new List<Entity>();
            this.entitiesDefault = new List<Entity>();
            this.entitiesBeforePlayer = new List<Entity>();
            this.entitiesPlayer = new List<Entity>();
            this.entitiesForeground = new List<Entity>();
            this.ParticleRenderPredicate = RenderParticlesDefault;

            this.Tickets = -1;
            this.TicketScore = -1;
        }

        #region Public Methods
        #region Tile Calculations
        public void GetScreenTiles(out int startX, out int endX, out int startY, out int endY, int paddingX = 0, int paddingY = 0)
        {
            // Uses the camera's current pixel scroll.
            GetScreenTiles(camera.Scroll.X, camera.Scroll.Y, out startX, out endX, out startY, out endY, paddingX, paddingY);
        }

        public void GetScreenTiles(int scrollX, int scrollY, out int startX, out int endX, out int startY, out int endY, int paddingX = 0, int paddingY = 0)
        {
            // The window starts two tiles before the tile under the scroll position. The count
            // comes from Core.DrawTilesX and DrawTilesY, and the end is exclusive because
            // DrawLayers loops with <. Example: scrollX 40 gives floor(2.5) - 2 = 0, so startX is
            // 0 and endX is DrawTilesX. With paddingX 1 that becomes -1 and DrawTilesX + 1. A
            // negative scroll floors downward: -8 gives -1 - 2 = -3.
            startX = Calc.Floor(scrollX / 16.0) - 2; // Starting X tile
            endX = startX + Core.DrawTilesX; // Ending X tile

            startY = Calc.Floor(scrollY / 16.0) - 2; // Starting Y tile
            endY = startY + Core.DrawTilesY; // Ending Y tile

            startX -= paddingX;
            endX += paddingX;
            startY -= paddingY;
            endY += paddingY;
        }
        #endregion
        #region Render Procedures
        /// <summary>
        /// Draws each visible layer of the background map with its own parallax scroll. DrawLayers
        /// is called separately per layer, because the scroll and tile window differ by layer.
        /// </summary>
        private void RenderBg(SpriteBatch batch, bool titleMode = false)
        {
            if (background == null)
            {
                return;
            }
            foreach (MapLayer layer in background.Layers)
            {
                if (!layer.Visible)
                {
                    continue;
                }
                int scrollX;
                int scrollY;
                // ScrollSpeed -1 pins the layer at scroll 0, and other values at or below 0 are
                // treated as 1, so the layer moves with the camera. Larger values divide the
                // camera scroll, making the layer move more slowly.
                double scroll = layer.ScrollSpeed;
                if (scroll == -1)
                {
                    scrollX = scrollY = 0;
                }
                else
                {
                    if (scroll <= 0)
                    {
                        scroll = 1;
                    }
                    // Horizontal parallax divides the camera's X scroll. Example: camera X 320
                    // with speed 2 gives 160.
                    scrollX = Calc.Floor(camera.Scroll.X / scroll);
                    // Pixel distance between the camera's bottom edge and the map's bottom edge.
                    // Vertical parallax is anchored to the bottom, so at the bottom of the map the
                    // background's bottom row lines up with the screen's bottom. Example with
                    // 16-pixel tiles: a 20-tile map, screen 240 and scrollY 40 give 320 - 240 - 40
                    // = 40. With speed 2 and a 30-tile background, scrollY is 480 - 240 - 20 =
                    // 220.
                    int deathOffset = (map.Height * Core.TileSize) - Core.ScreenHeight - camera.Scroll.Y;
                    scrollY = Calc.Floor((background.Height * Core.TileSize) - Core.ScreenHeight - (deathOffset / scroll));
                }
                // The tile window comes from the layer's own scroll, not the camera's.
                GetScreenTiles(scrollX, scrollY, out int startX, out int endX, out int startY, out int endY);
                int tileScrollX = Calc.Mod(scrollX, Core.TileSize);
                int tileScrollY = Calc.Mod(scrollY, Core.TileSize);
                if (singleLayer == null)
                {
                    singleLayer = new List<MapLayer>(1);
                }
                singleLayer.Clear();
                singleLayer.Add(layer);
                // Calls the generic DrawLayers directly with a constant depth of 1.0, so
                // background tiles never use top-down heights. It uses the background's dimensions
                // and each layer's own overflow settings.
                DrawLayers(new DepthSideView(1.0f), background.Tilesets, batch, singleLayer, startX, endX, startY, endY, background.Width, background.Height, tileScrollX, tileScrollY, LayerOverflow.PerLayer, LayerOverflow.PerLayer);
            }
        }

        /// <summary>
        /// Draws tile layers
        /// </summary>
        /// <param name="tilesets">List of tilesets</param>
        /// <param name="batch">SpriteBatch</param>
        /// <param name="layers">Layers to draw</param>
        /// <param name="startX">Starting (left) tile X</param>
        /// <param name="endX">Ending (right) tile X</param>
        /// <param name="startY">Starting (top) tile Y</param>
        /// <param name="endY">Ending (bottom) tile Y</param>
        /// <param name="tileScrollX">Scroll amount remaining in tile space</param>
        /// <param name="tileScrollY">Scroll amount remaining in tile space</param>
        /// <param name="overflowX">X overflow option</param>
        /// <param name="overflowY">Y overflow option</param>
        private void DrawLayers(List<TilesetInfo> tilesets, SpriteBatch batch, List<MapLayer> layers, int startX, int endX, int startY, int endY, int tileScrollX, int tileScrollY, LayerOverflow overflowX, LayerOverflow overflowY)
        {
            // Uses the current map's width and height.
            DrawLayers(tilesets, batch, layers, startX, endX, startY, endY, this.map.Width, this.map.Height, tileScrollX, tileScrollY, overflowX, overflowY);
        }

        private void DrawLayers(List<TilesetInfo> tilesets, SpriteBatch batch, List<MapLayer> layers, int startX, int endX, int startY, int endY, int mapWidth, int mapHeight, int tileScrollX, int tileScrollY, LayerOverflow overflowX, LayerOverflow overflowY)
        {
            // Picks the depth provider by map type. Passing it as a struct type argument lets
            // GetDepth be inlined with no boxing.
            if (this.map.Parent.Topdown)
            {
                DrawLayers<DepthTopdown>(new DepthTopdown(), tilesets, batch, layers, startX, endX, startY, endY, mapWidth, mapHeight, tileScrollX, tileScrollY, overflowX, overflowY);
                return;
            }
            DrawLayers<DepthSideView>(default(DepthSideView), tilesets, batch, layers, startX, endX, startY, endY, mapWidth, mapHeight, tileScrollX, tileScrollY, overflowX, overflowY);
        }

        /// <summary>
        /// All layers in the list go through one Deferred batch. For each layer, every tile in the
        /// window, shifted for moving layers, is mapped to a layer cell by the overflow mode.
        /// Empty, unknown and invisible tiles are skipped, and the rest are drawn with depth from
        /// the provider.
        /// </summary>
        private void DrawLayers<TDepthProvider>(TDepthProvider depthProvider, List<TilesetInfo> tilesets, SpriteBatch batch, List<MapLayer> layers, int startX, int endX, int startY, int endY, int mapWidth, int mapHeight, int tileScrollX, int tileScrollY, LayerOverflow overflowX, LayerOverflow overflowY)
            where TDepthProvider : struct, IDepthProvider
        {
            // Fetched once per call, so every coin tile in this pass shows the same animation
            // frame.
            ISpriteFrame coinTile = GetCoinFrame();
            // Origin passed to DrawSrc along with each tile's rotation and sprite effects.
            Vector2 origin = new Vector2(8);
            // Animated tile frame index at ten frames per second of game time. Example: 2.35 s
            // gives 23, which is passed to info.GetSource.
            int coinFrameNum = (int)(Time.Game.TotalSeconds * 10);
            // Start from the caller's overflow. They are replaced per layer only when the caller
            // passed PerLayer.
            LayerOverflow localOverflowX = overflowX;
            LayerOverflow localOverflowY = overflowY;

            batch.Begin(BatchSortMode.Deferred);
            foreach (MapLayer layer in layers)
            {
                // Probably better here than elsewhere, ensures renderer is showing us correct info somewhat soon after we know.
                layer.VisibleLastFrame = false;

                int localStartX;
                int localEndX;
                int localStartY;
                int localEndY;

                // Fractional layer offset in tiles, converted to whole pixels. Example with
                // 16-pixel tiles: offset 1.5 gives 24.
                int extraWorldX = Calc.Floor(layer.Offset.X * Core.TileSize);
                int extraWorldY = Calc.Floor(layer.Offset.Y * Core.TileSize);

                // Moving layers get MovingTileLayerPadding extra tiles on every side, and the
                // window is shifted back by the whole tiles of the offset, so cells that the
                // offset pushes into view are still sampled. Example: offset (3.25, 0) moves the
                // window 3 tiles left, and the drawing is pushed 52 px right (at 16-pixel tiles).
                if (layer.Offset != Vector2.Zero)
                {
                    localStartX = startX - MovingTileLayerPadding;
                    localStartY = startY - MovingTileLayerPadding;
                    localEndX = endX + MovingTileLayerPadding;
                    localEndY = endY + MovingTileLayerPadding;

                    Point extraTileCount = (Point)layer.Offset.Floor();
                    localStartX -= extraTileCount.X;
                    localStartY -= extraTileCount.Y;
                    localEndX -= extraTileCount.X;
                    localEndY -= extraTileCount.Y;
                }
                else
                {
                    localStartX = startX;
                    localStartY = startY;
                    localEndX = endX;
                    localEndY = endY;
                }

                // PerLayer lets each layer choose its own overflow. Render always passes Hide, and
                // RenderBg passes PerLayer.
                if (overflowX == LayerOverflow.PerLayer)
                {
                    localOverflowX = layer.OverflowX;
                }
                if (overflowY == LayerOverflow.PerLayer)
                {
                    localOverflowY = layer.OverflowY;
                }

                for (int tileY = localStartY; tileY < localEndY; tileY++)
                {
                    // Subtracting startY and the padding cancels GetScreenTiles' two-tile margin,
                    // so a tile lands at tileY * TileSize - scrollY + layer offset. Example with
                    // 16-pixel tiles: scrollY 40 gives startY 0 and tileScrollY 8, so tileY 3 is
                    // drawn at (3 - 0 - 2) * 16 - 8 = 8 = 48 - 40.
                    int destY = (tileY - startY - MovingTileLayerPadding) * Core.TileSize - tileScrollY + extraWorldY;
                    // Same formula for the first column of the row. destX then advances one tile
                    // per column in the loop header.
                    int destX = (localStartX - startX - MovingTileLayerPadding) * Core.TileSize - tileScrollX + extraWorldX;
                    for (int tileX = localStartX; tileX < localEndX; tileX++, destX += Core.TileSize)
                    {
                        // sampleTileX/Y might go out of bounds if the map is overflowing and set to clamping or repeating!
                        int sampleTileX;
                        // Clamp repeats the edge column for positions outside the layer area.
                        // Example: Area.Left 5 and Width 10 make tileX 2 sample column 0 and tileX
                        // 20 sample column 9.
                        if (localOverflowX == LayerOverflow.Clamp)
                        {
                            sampleTileX = tileX - layer.Area.Left;
                            if (sampleTileX < 0)
                            {
                                sampleTileX = 0;
                            }
                            else if (sampleTileX >= layer.Area.Width)
                            {
                                sampleTileX = layer.Area.Width - 1;
                            }
                        }
                        else if (localOverflowX == LayerOverflow.Repeat)
                        {
                            // Repeat wraps the area-relative column with Calc.Wrap. The bounds
                            // check below still rejects any column outside the area.
                            sampleTileX = Calc.Wrap(tileX - layer.Area.Left, layer.Area.Width);
                        }
                        else
                        {
                            // Hide, or any other mode, skips columns outside the area entirely.
                            if (((tileX < layer.Area.Left) || (tileX >= layer.Area.Right)))
                            {
                                continue;
                            }
                            sampleTileX = tileX - layer.Area.Left;
                        }

                        int sampleTileY;
                        // Rows follow the same three overflow rules as columns.
                        if (localOverflowY == LayerOverflow.Clamp)
                        {
                            sampleTileY = tileY - layer.Area.Top;
                            if (sampleTileY < 0)
                            {
                                sampleTileY = 0;
                            }
                            else if (sampleTileY >= layer.Area.Height)
                            {
                                sampleTileY = layer.Area.Height - 1;
                            }
                        }
                        else if (localOverflowY == LayerOverflow.Repeat)
                        {
                            sampleTileY = Calc.Wrap(tileY - layer.Area.Top, layer.Area.Height);
                        }
                        else
                        {
                            if (((tileY < layer.Area.Top) || (tileY >= layer.Area.Bottom)))
                            {
                                continue;
                            }
                            sampleTileY = tileY - layer.Area.Top;
                        }

                        // Final guard before indexing layer.Tiles. Any sample outside the area,
                        // whatever the overflow mode, is not drawn.
                        if (sampleTileX >= 0 && sampleTileX < layer.Area.Width && sampleTileY >= 0 && sampleTileY < layer.Area.Height)
                        {
                            MapTile tile = layer.Tiles[sampleTileX, sampleTileY];

                            // A zero tile ID is an empty cell.
                            if (tile.ID.IsZero)
                            {
                                continue;
                            }

                            // Coin cells use the shared animated coin frame at the bottom depth
                            // instead of a tileset source, and they do not set VisibleLastFrame.
                            if (tile.IsCoin)
                            {
                                // The layer-relative sample coordinates are what the provider
                                // receives as the tile position.
                                Depth depth = depthProvider.GetDepth(map, sampleTileX, sampleTileY, layer.ID);
                                coinTile.Draw(batch, new Vector2(destX, destY), Color.White, depth.Bottom);
                            }
                            else
                            {
                                // The tile ID carries both the tileset index and the tile index
                                // within it.
                                Tileset useTileset = tilesets[tile.ID.Tileset].Tileset;
                                TileInfo info = useTileset[tile.ID.Tile];
                                // Unknown or invisible tiles are skipped, and they do not count
                                // toward VisibleLastFrame.
                                if (info == null || info.Invisible)
                                {
                                    // This will only be nullref if the tileset was moved/deleted after being placed
                                    continue;
                                }
                                Depth depth;
                                // Foreground layers use default Depth (0, 0) and never query the
                                // provider.
                                if (!layer.Foreground)
                                {
                                    depth = depthProvider.GetDepth(map, sampleTileX, sampleTileY, layer.ID);
                                }
                                else
                                {
                                    depth = new Depth();
                                }
                                // The source rectangle depends on the tileset offset set by
                                // SetOffset before this call (unlit, light or zero) and on the
                                // animation frame. The destination adds the tileset's size
                                // offsets.
                                batch.DrawSrc(useTileset.Texture, info.GetSource(useTileset.Offset, coinFrameNum), new Vector2(destX + useTileset.TileSizeOffsetX, destY + useTileset.TileSizeOffsetY), Color.White, tile.Rotation, origin, tile.Effects, depth.Top, depth.Bottom);
                                // True only when at least one tileset tile was drawn. It was reset
                                // to false at the top of the layer loop.
                                layer.VisibleLastFrame = true;
                            }
                        }
                    }
                }
            }
            batch.End();
        }

        /// <summary>
        /// Draws the mask texture around one light-emitting entity during the stencil pass. Its
        /// size comes from LightWidth and LightHeight in tiles, plus a small flicker.
        /// </summary>
        private void DrawLight(SpriteBatch batch, Entity ent, Texture mask, int startX, int startY, int tileScrollX, int tileScrollY)
        {
            // Same tile-to-pixel conversion as DrawLayers, so lights line up with the tiles.
            double relTileX = ent.X - startX - MovingTileLayerPadding;
            double relTileY = ent.Y - startY - MovingTileLayerPadding;
            Vector2 posE = new Vector2(relTileX * Core.TileSize - tileScrollX, relTileY * Core.TileSize - tileScrollY).Floor();

            // One twelfth of a second in ticks. Game time is rounded down to this step, so each
            // light's flicker changes twelve times a second. Adding the entity's hash code offsets
            // the step per entity.
            const long FlickerTime = (long)(TimeSpan.TicksPerSecond / 12.0);
            // The flicker value is mapped through *2 - 1, rounded and doubled, giving a pixel
            // change to the light size. Example: a Flicker value of 0.8 gives 0.6, which rounds to
            // 1, so flickAmount is 2.
            int flickAmount = Calc.Round(MathHelper.Flicker(TimeSpan.FromTicks((Time.Game.Ticks + ent.GetHashCode()) / FlickerTime * FlickerTime)) * 2 - 1) * 2;
            // Light size in pixels. Example: LightWidth 3 gives 48 + flickAmount.
            int lightRangeX = Calc.Floor(ent.LightWidth * 16.0) + flickAmount;
            int lightRangeY = Calc.Floor(ent.LightHeight * 16.0) + flickAmount;
            // Raises the light's center by half the sprite's height above the entity's position.
            // With no sprite the offset is 0.
            int offsetY = ent.Sprite == null ? 0 : Calc.Floor(ent.Sprite.SizeY / 2.0 * 16.0);

            // Integer halves center the rectangle on the entity. An odd size puts the extra pixel
            // on the right or bottom.
            RectangleF rect = new RectangleF(posE.X - (lightRangeX / 2), posE.Y - offsetY - (lightRangeY / 2), lightRangeX, lightRangeY);
            RectangleF screen = new RectangleF(0, 0, batch.GraphicsDevice.Viewport.Width, batch.GraphicsDevice.Viewport.Height);

            // Lights entirely off the viewport are not drawn.
            if (rect.Intersects(screen))
            {
                batch.Draw(mask, rect, Color.White);
            }
        }
        #endregion
        #region Update Procedures
        public void UpdateCamera(Entity player)
        {
            // Camera.Update receives the entity to follow.
            camera.Update(player);
        }

        public void UpdateCamera(double x, double y)
        {
            // Sets the camera to a given position.
            camera.Set(x, y);
        }

        /// <summary>
        /// Draws a drop shadow under a visible entity that has HasDropShadow set. Render calls it
        /// only on top-down maps.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void RenderDropshadow(MapInstance map, SpriteBatch batch, Entity ent, ISpriteFrame dropshadow, Color dropshadowColor)
        {
            if (!ent.Visible || !ent.HasDropShadow)
            {
                return;
            }
            // The shadow's screen position uses ent.Z in place of Y, and the height lookups below
            // sample row Z.
            Vector2 drawPosition = GetRenderPosition(ent.X, ent.Z);
            // Calculate the height offset using both the current X-Z position, and the maximum X offset of the entity's collision.
            // This makes the dropshadow be aligned with the entity better on stairs.
            Rectangle collision;
            RectangleF collisionF, boundsF;
            ent.GetCollisionInfo(out collision, out collisionF, out boundsF);
            // Lifts the shadow by the higher ground height under the left and right edges of the
            // entity's bounds. Example: 8 px under the left edge and 16 px under the right lifts
            // it 16 px. The depth takes the smaller of the two edge depths.
            float entHeight = Math.Max(map.GetHeightPixels(Calc.Floor(boundsF.Left), Calc.Floor(ent.Z)), map.GetHeightPixels(Calc.Floor(boundsF.Right), Calc.Floor(ent.Z)));
            float depth = Math.Min(Core.WorldHeightToDepth(map.GetHeight(Calc.Floor(boundsF.Left), Calc.Floor(ent.Z))), Core.WorldHeightToDepth(map.GetHeight(Calc.Floor(boundsF.Right), Calc.Floor(ent.Z))));
            // Centres the shadow on the position before lifting it by the ground height.
            dropshadow.Draw(batch, drawPosition - new Vector2(dropshadow.Width / 2, dropshadow.Height / 2 + entHeight), dropshadowColor, depth);
        }

        /// <summary>
        /// Delegates are stored once, so each SetOffset call in Render does not convert a method
        /// group to a new delegate.
        /// </summary>
        private static Func<Tileset, Point> GetUnlitOffset = _GetUnlitOffset;
        private static Func<Tileset, Point> GetLightOffset = _GetLightOffset;
        private static Func<Tileset, Point> GetOffsetZero = _GetOffsetZero;

        /// <summary>
        /// Unlit offsets serve the first pass on lit maps, light offsets the second pass, and zero
        /// offsets unlit maps.
        /// </summary>
        private static Point _GetUnlitOffset(Tileset ts) { return ts.UnlitOffset; }
        private static Point _GetLightOffset(Tileset ts) { return ts.LightOffset; }
        private static Point _GetOffsetZero(Tileset ts) { return Point.Zero; }
        #endregion
        #region Support Procedures
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private bool IsEntHidden(Entity ent) { return ent.Hidden && ((map == null) || map.HasLighting); }

        /// <summary>
        /// Draws the visible text areas of one draw order. TextArea.Render is called outside the
        /// caller's batch, so that batch is ended before the first area drawn and restarted with
        /// BeginPalette after the last. If no area is drawn the batch is left untouched. A null
        /// batch means the caller has none open.
        /// </summary>
        private void DrawTextAreas(SpriteDrawOrder order, int startX, int startY, int endX, int endY, SpriteBatch beginEndBatch)
        {
            // Tile-space window from GetScreenTiles, widened by one tile, so areas at the edges
            // still draw.
            RectangleF visibleRange = RectangleF.FromLTRB(startX - 1, startY - 1, endX + 1, endY + 1);
            bool startedOnceAlready = false;
            // Walks the list from last to first, so later areas are drawn first.
            for (int i = map.SpecialAreas.Count - 1; i >= 0; i--)
            {
                if (!(map.SpecialAreas[i] is TextArea textArea))
                {
                    continue;
                }
                if (!textArea.Visible)
                {
                    continue;
                }
                if (textArea.DrawOrder != order)
                {
                    continue;
                }
                if (textArea.Area.Intersects(visibleRange))
                {
                    if (!startedOnceAlready)
                    {
                        startedOnceAlready = true;
                        beginEndBatch?.End();
                    }
                    textArea.Render(GetRenderPosition(textArea.Area.Left, textArea.Area.Top));
                }
            }
            if (startedOnceAlready)
            {
                beginEndBatch?.BeginPalette();
            }
        }
        #endregion
        #region Main Render Procedure
        /// <summary>
        /// Draws one frame. titleMode skips the entity passes and all but the last text-area pass,
        /// renderUi adds prompts and the HUD, and hidePlayer leaves out the separately drawn
        /// player. clear=false keeps the previous stencil, colour and depth contents.
        /// </summary>
        public void Render(SpriteBatch batch, Entity player, List<ParticleRef> particles, bool titleMode = false, bool renderUi = false, bool hidePlayer = false, bool clear = true)
        {
            if (map == null)
            {
                return;
            }
            // Created on first Render. Its frame is set right after, so GetCoinFrame returns the
            // current coin frame for both tiles and the HUD.
            if (coinAnimState == null)
            {
                coinAnimState = new AnimState();
            }
            coinAnimState.Frame = Coin.GetCoinFrame();
            ISpriteFrame dropshadow = Assets.Get<ISprite>(AssetType.DropshadowSprite).GetStanding(dropshadowAnimState, false);

            // Palette colour at 0.5, shared by every drop shadow in this frame.
            Color dropshadowColor = Palette.DefaultPalette.ToColor(0.5);
            GetScreenTiles(out int startX, out int endX, out int startY, out int endY);
            // Pixel scroll left inside the first tile, used with the tile window by DrawLayers and
            // DrawLight.
            int tileScrollX = Calc.Mod(camera.Scroll.X, Core.TileSize);
            int tileScrollY = Calc.Mod(camera.Scroll.Y, Core.TileSize);

            #region Sorting of entities
            entitiesUnderBlocks.Clear();
            entitiesBeforeEntities.Clear();
            entitiesDefault.Clear();
            entitiesBeforePlayer.Clear();
            entitiesPlayer.Clear();
            entitiesForeground.Clear();

            // A player whose DrawOrder is exactly UnderBlocks is bucketed like any other entity.
            // Any other player is kept out of the buckets and drawn on its own after the Player
            // bucket, along with the fade-out revive-cloud draw.
            bool playerSortedWithEntities = player != null && player.DrawOrder == SpriteDrawOrder.UnderBlocks;
            foreach (Entity ent in map.Entities)
            {
                if (IsEntHidden(ent)) continue;
                if (ent == player && !playerSortedWithEntities) continue;
                SpriteDrawOrder order = ent.DrawOrder;
                // Unspecified is treated as Default.
                if (order == SpriteDrawOrder.Unspecified)
                {
                    order = SpriteDrawOrder.Default;
                }
                // DrawOrder is a flag set. Each flag that is set adds the entity to that bucket,
                // and each pass passes its own order to Render.
                bool allowsUnderBlocks = (order & SpriteDrawOrder.UnderBlocks) == SpriteDrawOrder.UnderBlocks;
                bool allowsBeforeEntities = (order & SpriteDrawOrder.BeforeEntities) == SpriteDrawOrder.BeforeEntities;
                bool allowsDefault = (order & SpriteDrawOrder.Default) == SpriteDrawOrder.Default;
                bool allowsBeforePlayer = (order & SpriteDrawOrder.BeforePlayer) == SpriteDrawOrder.BeforePlayer;
                bool allowsPlayer = (order & SpriteDrawOrder.Player) == SpriteDrawOrder.Player;
                bool allowsForeground = (order & SpriteDrawOrder.Foreground) == SpriteDrawOrder.Foreground;
                if (allowsUnderBlocks)
                {
                    entitiesUnderBlocks.Add(ent);
                }
                if (allowsBeforeEntities)
                {
                    entitiesBeforeEntities.Add(ent);
                }
                if (allowsDefault)
                {
                    entitiesDefault.Add(ent);
                }
                if (allowsBeforePlayer)
                {
                    entitiesBeforePlayer.Add(ent);
                }
                if (allowsPlayer)
                {
                    entitiesPlayer.Add(ent);
                }
                if (allowsForeground)
                {
                    entitiesForeground.Add(ent);
                }
            }
            #endregion

            #region Sort layers

            backgroundLayers.Clear();
            blockLayers.Clear();
            foregroundLayers.Clear();

            // Top-down maps have no block group: every non-foreground layer goes to the
            // background. Coin layers marked foreground stay out of the foreground group on both
            // map types.
            if (map.Parent.Topdown)
            {
                foreach (MapLayer layer in map.ActiveLayers)
                {
                    if (layer.Foreground && !layer.IsCoinLayer)
                    {
                        foregroundLayers.Add(layer);
                    }
                    else
                    {
                        backgroundLayers.Add(layer);
                    }
                }
            }
            else
            {
                foreach (MapLayer layer in map.ActiveLayers)
                {
                    if (layer.Foreground && !layer.IsCoinLayer)
                    {
                        foregroundLayers.Add(layer);
                    }
                    else if (layer.Blocks || layer.Fringe)
                    {
                        blockLayers.Add(layer);
                    }
                    else
                    {
                        backgroundLayers.Add(layer);
                    }
                }
            }

            #endregion

            // Stencil is cleared before the light pass, so only this frame's lights mark it.
            if (clear)
            {
                batch.GraphicsDevice.Clear(ClearOptions.Stencil);
            }

            applyMask = map.HasLighting;
            // Lit maps draw their first pass with unlit tileset offsets. Unlit maps use zero
            // offsets throughout.
            Func<Tileset, Point> getOffset = map.HasLighting ? GetUnlitOffset : GetOffsetZero;
            // Render lights
            if (applyMask)
            {
                Texture mask = Assets.Get<Texture>(AssetType.TexCircleMask);
                // The effect's testAlpha is set to 0.5 for the light pass and restored afterwards.
                float prevAlpha = batch.GraphicsDevice.BuiltinAssets.BasicEffect["testAlpha"].GetFloat();
                batch.GraphicsDevice.BuiltinAssets.BasicEffect["testAlpha"].SetValue(0.5f);
                // Lights draw into the stencil with value 1.
                StencilState.Write(1).Apply();
                batch.Begin(BatchSortMode.Deferred);
                foreach (Entity ent in map.Entities)
                {
                    if (!ent.IsLight) continue;
                    if (!ent.Visible) continue;
                    DrawLight(batch, ent, mask, startX, startY, tileScrollX, tileScrollY);
                }
                batch.End();
                batch.GraphicsDevice.BuiltinAssets.BasicEffect["testAlpha"].SetValue(prevAlpha);
            }
            // Colour and depth are cleared after the light pass, but stencil is not, so the light
            // stamps survive as the mask for the tile passes.
            if (clear)
            {
                batch.GraphicsDevice.Clear(Color.Black, ClearOptions.Target | ClearOptions.DepthBuffer);
            }
            if (applyMask)
            {
                // Stencil test for the first drawing of each tile group.
                StencilState.MaskWhereStencil(StencilFunc.Greater, 0).Apply();
            }

            // Draw background
            if (background != null)
            {
                // The background's tilesets need the same offset as the map's, because RenderBg
                // draws them.
                background.Tilesets.SetOffset(getOffset);
            }
            RenderBg(batch, titleMode);
            // Draw background layers
            map.Tilesets.SetOffset(getOffset);
            DrawLayers(map.Tilesets, batch, backgroundLayers, startX, endX, startY, endY, tileScrollX, tileScrollY, LayerOverflow.Hide, LayerOverflow.Hide);
            // Second drawing under the opposite stencil test with light offsets. It redraws the
            // background and background layers, then disables stencil for the entity pass.
            if (applyMask)
            {
                StencilState.MaskUnlessStencil(StencilFunc.Greater, 0).Apply();
                if (background != null)
                {
                    background.Tilesets.SetOffset(GetLightOffset);
                }
                RenderBg(batch, titleMode);
                // Draw background layers again, but with light offset and unlit-area mask
                map.Tilesets.SetOffset(GetLightOffset);
                DrawLayers(map.Tilesets, batch, backgroundLayers, startX, endX, startY, endY, tileScrollX, tileScrollY, LayerOverflow.Hide, LayerOverflow.Hide);
                StencilState.Disabled.Apply();
            }

            // Draw entities with UnderBlocks pass
            if (!titleMode)
            {
                // UnderBlocks entities are drawn before the block layers, so blocks cover them.
                batch.BeginPalette();
                foreach (Entity ent in entitiesUnderBlocks)
                {
                    ent.Render(batch, GetRenderPosition(ent), SpriteDrawOrder.UnderBlocks);
                }
                batch.End();
            }

            if (applyMask)
            {
                StencilState.MaskWhereStencil(StencilFunc.Greater, 0).Apply();
            }

            // Draw block layers
            map.Tilesets.SetOffset(getOffset);
            // Block layers (Blocks or Fringe) with the first-pass offsets.
            DrawLayers(map.Tilesets, batch, blockLayers, startX, endX, startY, endY, tileScrollX, tileScrollY, LayerOverflow.Hide, LayerOverflow.Hide);
            if (applyMask)
            {
                StencilState.MaskUnlessStencil(StencilFunc.Greater, 0).Apply();
                map.Tilesets.SetOffset(GetLightOffset);
                DrawLayers(map.Tilesets, batch, blockLayers, startX, endX, startY, endY, tileScrollX, tileScrollY, LayerOverflow.Hide, LayerOverflow.Hide);
                // On lit maps, hidden entities are drawn only here, under the second stencil test,
                // with their own DrawOrder.
                batch.BeginPalette();
                foreach (Entity ent in map.Entities)
                {
                    // Skips every entity that is not hidden.
                    if (!IsEntHidden(ent))
                    {
                        continue;
                    }

                    ent.Render(batch, GetRenderPosition(ent), ent.DrawOrder);
                }
                batch.End();
                StencilState.Disabled.Apply();
            }

            // Handle text areas and entities
            if (!titleMode)
            {
                // Draw text areas under entities
                DrawTextAreas(SpriteDrawOrder.BeforeEntities, startX, startY, endX, endY, null);

                // Draw entities in default order
                batch.BeginPalette();
                // One palette batch spans every entity pass below. DrawTextAreas ends and restarts
                // it when it has areas to draw. On top-down maps each entity's shadow is drawn
                // after its sprite.
                foreach (Entity ent in entitiesBeforeEntities)
                {
                    ent.Render(batch, GetRenderPosition(ent), SpriteDrawOrder.BeforeEntities);
                    if (map.Parent.Topdown)
                    {
                        RenderDropshadow(map, batch, ent, dropshadow, dropshadowColor);
                    }
                }
                // Draw text areas over those entities (with default DrawOrder)
                DrawTextAreas(SpriteDrawOrder.Default, startX, startY, endX, endY, batch);
                foreach (Entity ent in entitiesDefault)
                {
                    ent.Render(batch, GetRenderPosition(ent), SpriteDrawOrder.Default);
                    if (map.Parent.Topdown)
                    {
                        RenderDropshadow(map, batch, ent, dropshadow, dropshadowColor);
                    }
                }
                // Draw text areas under the player
                DrawTextAreas(SpriteDrawOrder.BeforePlayer, startX, startY, endX, endY, batch);
                foreach (Entity ent in entitiesBeforePlayer)
                {
                    ent.Render(batch, GetRenderPosition(ent), SpriteDrawOrder.BeforePlayer);
                    if (map.Parent.Topdown)
                    {
                        RenderDropshadow(map, batch, ent, dropshadow, dropshadowColor);
                    }
                }
                // Draw text areas over those entities (with player DrawOrder)
                DrawTextAreas(SpriteDrawOrder.Player, startX, startY, endX, endY, batch);
                foreach (Entity ent in entitiesPlayer)
                {
                    ent.Render(batch, GetRenderPosition(ent), SpriteDrawOrder.Player);
                    if (map.Parent.Topdown)
                    {
                        RenderDropshadow(map, batch, ent, dropshadow, dropshadowColor);
                    }
                }

                // Draw the player (in default order)
                if (!hidePlayer && !playerSortedWithEntities && player != null)
                {
                    // For the separately drawn player, the shadow is drawn before the sprite.
                    Entity ent = player;
                    if (map.Parent.Topdown)
                    {
                        RenderDropshadow(map, batch, ent, dropshadow, dropshadowColor);
                    }
                    ent.Render(batch, GetRenderPosition(ent), SpriteDrawOrder.Player);
                }
                // Draw text areas over the player
                DrawTextAreas(SpriteDrawOrder.Foreground, startX, startY, endX, endY, batch);
                // Draw entities over player
                foreach (Entity ent in entitiesForeground)
                {
                    ent.Render(batch, GetRenderPosition(ent), SpriteDrawOrder.Foreground);
                    if (map.Parent.Topdown)
                    {
                        RenderDropshadow(map, batch, ent, dropshadow, dropshadowColor);
                    }
                }
                // Closes the batch opened for the entity passes. Particles and foreground layers
                // follow.
                batch.End();
            }

            // Draw particles
            RenderParticles(batch, particles, ParticleRenderPredicate ?? RenderParticlesDefault);

            // Foreground layers get the same two stencil passes as the other tile groups.
            if (applyMask)
            {
                StencilState.MaskWhereStencil(StencilFunc.Greater, 0).Apply();
            }
            // Draw foreground layers
            map.Tilesets.SetOffset(getOffset);
            DrawLayers(map.Tilesets, batch, foregroundLayers, startX, endX, startY, endY, tileScrollX, tileScrollY, LayerOverflow.Hide, LayerOverflow.Hide);
            if (applyMask)
            {
                StencilState.MaskUnlessStencil(StencilFunc.Greater, 0).Apply();
                map.Tilesets.SetOffset(GetLightOffset);
                DrawLayers(map.Tilesets, batch, foregroundLayers, startX, endX, startY, endY, tileScrollX, tileScrollY, LayerOverflow.Hide, LayerOverflow.Hide);
                StencilState.Disabled.Apply();
            }

            // Draw player-attached cloud, if applicable
            if (!playerSortedWithEntities)
            {
                // When the player rides a revive cloud, the player is drawn again after the
                // foreground layers, with both the player's and the cloud's alpha cut to a third.
                // Both alphas are restored right after, so only this draw is faded.
                Player p = player as Player;
                if (p != null)
                {
                    Cloud cloud = p.Vehicle as Cloud;
                    if (cloud != null && cloud.IsReviveCloud)
                    {
                        if (!hidePlayer && player != null)
                        {
                            batch.BeginPalette();
                            // Draw the remaining player sprite transparent
                            Entity ent = player;
                            double playerOldAlpha = ent.Alpha;
                            ent.Alpha /= 3;
                            double cloudOldAlpha = cloud.Alpha;
                            cloud.Alpha /= 3;
                            ent.Render(batch, GetRenderPosition(ent), SpriteDrawOrder.Player);
                            cloud.Alpha = cloudOldAlpha;
                            ent.Alpha = playerOldAlpha;
                            batch.End();
                        }
                    }
                }
            }

            // Remaining text areas
            DrawTextAreas(SpriteDrawOrder.Unspecified, startX, startY, endX, endY, null);

            if (renderUi)
            {
                // Draw prompts
                if (player != null && !player.Dying && !player.Dead)
                {
                    // Enter prompts come from IEnterable entities. When several offer a direction,
                    // the last one in map.Entities wins. An IEnterable with HideEnterPrompt set
                    // falls through to the dialog check instead.
                    bool anyUpdates = false;
                    IEnterable chosenEntity = null;
                    EnterPrompt chosenPrompt = default(EnterPrompt);
                    interactPrompt = false;
                    foreach (Entity ent in map.Entities)
                    {
                        if (ent is IEnterable enter && !enter.HideEnterPrompt)
                        {
                            EnterPrompt prompt = enter.GetEnterPrompt(player);
                            if (prompt.Direction != InputDirection.None)
                            {
                                chosenPrompt = prompt;
                                chosenEntity = enter;
                            }
                        }
                        else if (!ent.Dialog.IsNullOrEmpty() && !ent.Dying && ent.Visible && player.OnGround)
                        {
                            // Dialog entities trigger the interact hint only while the player is
                            // on the ground, within 2 tiles horizontally and 0.75 vertically.
                            if (Math.Abs(player.X - ent.X) < 2)
                            {
                                if (Math.Abs(player.Y - ent.Y) < 0.75)
                                {
                                    interactPrompt = true;
                                }
                            }
                        }
                    }

                    string contents = null;
                    if (chosenEntity != null)
                    {
                        // A custom prompt from the entity takes precedence. If it returns null,
                        // the text comes from the prompt's direction, and None gives no text.
                        contents = chosenEntity.GetCustomEnterPrompt(player);
                    }
                    if (contents == null)
                    {
                        contents = chosenPrompt.Direction switch
                        {
                            InputDirection.Up => EnterUpText,
                            InputDirection.Left => EnterLeftText,
                            InputDirection.Down => EnterDownText,
                            InputDirection.Right => EnterRightText,
                            _ => null,
                        };
                    }

                    // Text and time are remembered whenever there is text. lastEnterPrompt, whose
                    // Timeout controls how long it lingers, is updated only when a direction was
                    // found.
                    if (contents != null)
                    {
                        lastEnterPromptText = contents;
                        lastEnterPromptTime = Time.Real;
                    }
                    if (chosenPrompt.Direction != InputDirection.None)
                    {
                        lastEnterPrompt = chosenPrompt;
                    }

                    // Prompts sit above the sprite: SizeY tiles plus 2 px above the player's
                    // render position.
                    Vector2 basePos = GetRenderPosition(player);
                    if (player.Sprite != null)
                    {
                        basePos -= new Vector2(0, (player.Sprite.SizeY * Core.TileSize) + 2);
                    }

                    // The interact hint takes precedence over a lingering enter hint.
                    if (interactPrompt)
                    {
                        anyUpdates = true;
                        MainFont.DrawAligned(StringMacros.ProcessBinds(InteractHintText), basePos, Core.Colors.LevelIndicatorText, HAlign.Center, VAlign.Bottom, Core.Colors.LevelIndicatorStroke);
                    }
                    else if (lastEnterPromptText != null && lastEnterPromptTime + lastEnterPrompt.Timeout >= Time.Real)
                    {
                        // Shown while Time.Real has not passed the last prompt time plus its
                        // Timeout.
                        anyUpdates = true;
                        MainFont.DrawAligned(StringMacros.ProcessBinds(lastEnterPromptText), basePos, Core.Colors.LevelIndicatorText, HAlign.Center, VAlign.Bottom, Core.Colors.LevelIndicatorStroke);
                    }

                    // The fly hint appears only when no other prompt was drawn this frame.
                    if (!anyUpdates && player is Player asPlayer && asPlayer.ShowFlyPrompt)
                    {
                        anyUpdates = true;
                        string arrowsText = StringMacros.GetDPadText();
                        string text;
                        if (arrowsText == null)
                        {
                            text = FlyFallbackText;
                        }
                        else
                        {
                            text = StringCache.Format(FlyDefaultText, arrowsText);
                        }
                        // Drawn top-aligned, 12 px below the player's render position.
                        MainFont.DrawAligned(text, GetRenderPosition(player) + new Vector2(0, 12), Core.Colors.LevelIndicatorText, HAlign.Center, VAlign.Top, Core.Colors.LevelIndicatorStroke);
                    }
                }

                // Draw heads-up display
                batch.Begin(BatchSortMode.Deferred);
                batch.Draw(Assets.Get<Texture>(AssetType.HudBase), Vector2.Zero, Color.White);

                if (player != null && player is Player asPlayer2)
                {
                    // Ki speed divided by the sprint threshold, clamped to 0..1, scaled by 7 and
                    // truncated. At most 6 ticks are drawn, and 7 (only a ratio of 1 or more) adds
                    // a flashing icon. Example: 0.5 gives 3 ticks, 0.99 gives 6 ticks with no
                    // icon, 1.0 gives 6 ticks plus the icon.
                    int speedCapsules = (int)((Calc.Clamp(asPlayer2.KiSpeed / asPlayer2.SprintThreshold, 0, 1)) * 7);
                    Texture kiTick = Assets.Get<Texture>(AssetType.KiTick);
                    for (int capsuleI = 0; capsuleI < Math.Min(6, speedCapsules); capsuleI++)
                    {
                        // Ticks sit side by side, one texture width apart, starting at (399, 21).
                        batch.Draw(kiTick, new Vector2(399, 21) + new Vector2(kiTick.Width, 0) * capsuleI, Color.White);
                    }
                    if (speedCapsules >= 7)
                    {
                        // The wave is scaled by 1.5 and clamped to 0..1, so the icon stays fully
                        // opaque for part of each cycle.
                        double waveAlpha = Calc.Clamp(Calc.Wave(Time.Game, (float)(Math.PI * 12)) * 1.5, 0, 1);
                        batch.Draw(Assets.Get<Texture>(AssetType.KiSpeed), new Vector2(454, 18), Color.White * waveAlpha);
                    }
                    asPlayer2.RenderSpecialUI(batch, GetRenderPosition(asPlayer2));
                }

                // Offset from each HUD icon to its number text.
                Vector2 letterOff = new Vector2(19, 1);
                Vector2 coinTextPos = new Vector2(64, 18);
                ISpriteFrame coinTile = GetCoinFrame();
                coinTile.Draw(batch, coinTextPos, Color.White, 0);
                string ticketCountString = Tickets >= 0 ? StringCache.ToStringCached(Tickets) : "";
                // The ticket row width is the count text plus the icon offset, so icon and number
                // are centred on the screen together.
                double ticketRowWidth = MainFont.Measure(ticketCountString).Width + letterOff.X;
                Vector2 centeredText;
                centeredText = new Vector2(((Core.ScreenWidth) - ticketRowWidth) / 2, coinTextPos.Y);
                if (Tickets >= 0)
                {
                    if (ticketAnimState == null)
                    {
                        ticketAnimState = new AnimState();
                    }
                    // The ticket animation only advances while the counter is shown.
                    Coin.UpdateCoinFrame(ticketAnimState, Time.GameElapsed);
                    ISpriteFrame ticketTile = Assets.Get<ISprite>(AssetType.TicketSprite).GetIdle(ticketAnimState, false);
                    ticketTile.Draw(batch, centeredText.Floor(), Color.White, 0);
                }
                batch.End();

                if (Map != null && Map.Parent != null && Map.Parent.InstantDeath)
                {
                    string instantText = Game.InstantDeathText;
                    double instantSize = MainFont.Measure(instantText).Width;
                    // The warning is centred on the same row as the counters.
                    Vector2 position = new Vector2(((Core.ScreenWidth) - instantSize) / 2, coinTextPos.Y);
                    MainFont.Draw(instantText, position, Core.Colors.DangerTextColor, Core.Colors.DangerTextStroke);
                }

                // The level label falls back from the map's custom indicator to the game state's
                // string, then to "?".
                string mapNumString = Map.Parent.CustomIndicator ?? Core.GameState?.GetLevelIndicatorString() ?? "?";
                string coinNum = Core.GameState == null ? "?" : StringCache.ToStringCached(Core.GameState.Coins);
                MainFont.Draw(mapNumString, new Vector2(30, 19), Core.Colors.LevelIndicatorText, Core.Colors.LevelIndicatorStroke);
                MainFont.Draw(coinNum, coinTextPos + letterOff, Core.Colors.LevelIndicatorText, Core.Colors.LevelIndicatorStroke);

                if (Tickets >= 0)
                {
                    MainFont.Draw(ticketCountString, centeredText + letterOff, Core.Colors.LevelIndicatorText, Core.Colors.LevelIndicatorStroke);
                }

                // The ticket score is centred one row (16 px) below the counters.
                if (TicketScore >= 0)
                {
                    string score = TicketScore >= 0 ? StringCache.ToStringCached(TicketScore) : "";
                    double size = MainFont.Measure(score).Width;
                    Vector2 textPos = new Vector2(((Core.ScreenWidth) - size) / 2, coinTextPos.Y + 16);
                    MainFont.Draw(score, textPos, Core.Colors.LevelIndicatorText, Core.Colors.LevelIndicatorStroke);
                }
            }

            // Debug overlays are drawn after everything else, with or without renderUi.
            if (Core.DebugCollisionBoxes)
            {
                batch.Begin(BatchSortMode.Deferred);
                foreach (Entity ent in map.Entities)
                {
                    ent.RenderCollisionBoxes(batch, this);
                }
                batch.End();
            }

            if (Core.DebugHitboxes)
            {
                batch.Begin(BatchSortMode.Deferred);
                foreach (Entity ent in map.Entities)
                {
                    ent.RenderHitboxes(batch, this);
                }
                batch.End();
            }

            if (Core.DebugCamera)
            {
                RectangleF camBounds = camera.Bounds;
                batch.Begin(BatchSortMode.Deferred, TextureFilter.Point);
                // Four one-pixel lines outline the camera bounds in red at 75 % strength.
                batch.DrawRectangle(new RectangleF(camBounds.Left, camBounds.Top, camBounds.Width, 1), Color.Red * 0.75);
                batch.DrawRectangle(new RectangleF(camBounds.Left, camBounds.Top, 1, camBounds.Height), Color.Red * 0.75);
                batch.DrawRectangle(new RectangleF(camBounds.Left, camBounds.Bottom, camBounds.Width, 1), Color.Red * 0.75);
                batch.DrawRectangle(new RectangleF(camBounds.Right, camBounds.Top, 1, camBounds.Height), Color.Red * 0.75);
                batch.End();
            }
        }
        #endregion

        public ISpriteFrame GetCoinFrame()
        {
            // Uses coinAnimState, whose frame Render sets each frame.
            return Assets.Get<ISprite>(AssetType.CoinTileSprite).GetStanding(coinAnimState, false);
        }

        #region Particles
        /// <summary>
        /// Default predicate: every particle is rendered, whatever its flags.
        /// </summary>
        public static bool RenderParticlesDefault(ParticleFlags flags)
        {
            return true;
        }

        public void RenderParticles(SpriteBatch batch, List<ParticleRef> particles, Func<ParticleFlags, bool> predicate)
        {
            // A null or empty list returns without opening a batch.
            if (particles == null || particles.Count == 0)
            {
                return;
            }
            batch.BeginPalette();
            for (int i = 0; i < particles.Count; i++)
            {
                Particle prt = particles[i].Value;
                // Entries whose Value is null are skipped.
                if (prt == null)
                {
                    continue;
                }
                if (!predicate(prt.Flags))
                {
                    continue;
                }
                prt.Render(batch, GetRenderPosition(prt.Position.X, prt.Position.Y));
            }
            batch.End();
        }
        #endregion
        #region Math Procedures
        /// <summary>
        /// Gets the position where an entity should be drawn on screen
        /// </summary>
        public Vector2 GetRenderPosition(Entity ent)
        {
            // A null entity maps to the screen origin.
            if (ent == null) return Vector2.Zero;
            return GetRenderPosition(ent.X, ent.Y);
        }

        /// <summary>
        /// Gets the position where something should be rendered (in tile coordinates local to the top left of the screen) given real world tile coordinates.
        /// </summary>
        public Vector2 GetRenderPosition(double x, double y)
        {
            // World tiles to screen pixels, floored. Example with 16-pixel tiles: x 3.0 and scroll
            // X 40 give 48 - 40 = 8.
            return new Vector2((x * Core.TileSize) - camera.Scroll.X, (y * Core.TileSize) - camera.Scroll.Y).Floor();
        }

        /// <summary>
        /// Calculates the real world (tile space) coordinate for a given absolute screen position (i.e. the screen position a mouse input is at).
        /// </summary>
        public Vector2 GetWorldPosition(double x, double y)
        {
            // Inverse of GetRenderPosition without flooring. Example with 16-pixel tiles: screen X
            // 8 and scroll X 40 give 48 / 16 = 3.0.
            return GetWorldPosition(new Vector2(x, y));
        }

        /// <summary>
        /// Calculates the real world (tile space) coordinate for a given absolute screen position (i.e. the screen position a mouse input is at).
        /// </summary>
        public Vector2 GetWorldPosition(Vector2 screen)
        {
            // Adds the camera scroll back to the screen position, then divides by the tile size.
            return new Vector2((screen.X + camera.Scroll.X) / Core.TileSize, (screen.Y + camera.Scroll.Y) / Core.TileSize);
        }
        #endregion
        #endregion
        #region Properties
        /// <summary>
        /// A negative value hides the ticket counter. The constructor sets -1.
        /// </summary>
        public int Tickets { get; set; }
        /// <summary>
        /// A negative value hides the score line under the counters. The constructor sets -1.
        /// </summary>
        public int TicketScore { get; set; }
        /// <summary>
        /// Setting null makes Render draw nothing.
        /// </summary>
        public MapInstance Map
        {
            get { return this.map; }
            set { this.map = value; }
        }
        /// <summary>
        /// Null skips the parallax background.
        /// </summary>
        public Map Background
        {
            get { return this.background; }
            set { this.background = value; }
        }
        public Camera Camera
        {
            // Created once in the constructor and never replaced.
            get { return this.camera; }
        }
        /// <summary>
        /// Filters particles by their flags in Render. Null falls back to RenderParticlesDefault.
        /// </summary>
        public Func<ParticleFlags, bool> ParticleRenderPredicate { get; set; }
        #endregion
    }
}
