/*
 * Provides the base class for arcade mini games and the sprite type they draw. A subclass
 * overrides the input hooks, Update and Render. It draws through helpers that share the parent's
 * one sprite batch: GetBatch remembers which Begin mode is open and ends and restarts the batch
 * only when a caller needs another mode, and text and clear calls end it first. Each frame must
 * finish with EndRender, which closes the batch and stores the current input so LastInput can
 * report the previous frame. Static helpers turn resource files into loadable resources and then
 * into plain values.
 */
using Franca;
using Franca.Gui;
using Franca.Text;
using RalsaFen.Maps;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace RalsaFen.MiniGames {
    public class MiniGameSprite {
        /// <summary>
        /// Tile size comes from the sprite's SizeX and SizeY, and source size from the current
        /// frame. With no sprite, every field is zero.
        /// </summary>
        public readonly struct SizeInfo {
            public readonly int TileWidth;

            public readonly int TileHeight;

            public readonly int SourceWidth;

            public readonly int SourceHeight;

            public SizeInfo(int tileWidth, int tileHeight, int sourceWidth, int sourceHeight) {
                TileWidth = tileWidth;
                TileHeight = tileHeight;
                SourceWidth = sourceWidth;
                SourceHeight = sourceHeight;
            }
        }

        /// <summary>
        /// Draw takes this as the bottom-center of the frame: a 16 by 24 frame at (100, 50) gets
        /// its top-left at (92, 26) before RenderOffset is added.
        /// </summary>
        public Vector2 Position;

        private MiniGame game;

        private ISprite sprite;

        /// <summary>
        /// Frame counter and loop flag kept by this sprite and passed to the sprite's GetAnimByType
        /// on every frame lookup.
        /// </summary>
        private AnimState anim;

        public MiniGameSprite(MiniGame game, ISprite sprite) {
            this.game = game;
            this.sprite = sprite;
            this.anim = new AnimState();
            // Opacity and Scale start at 1 so a new sprite draws fully opaque at its natural size;
            // every other setting starts at its default value.
            this.Opacity = 1.0;
            this.Scale = new SizeF(1.0, 1.0);
        }

        /// <summary>
        /// Copies the internal sprite render data from another <see cref="MiniGameSprite"/> without copying
        /// position or rendering information. Also does not copy animation information.
        /// </summary>
        /// <param name="source">Source sprite</param>
        public void CopyInternalSprite(MiniGameSprite source) {
            this.sprite = source.sprite;
        }

        /// <summary>
        /// Also clears the loop flag, so HasAnimLooped reads false until the sprite reports a loop
        /// again.
        /// </summary>
        public void ResetAnimation() {
            this.anim.Frame = 0;
            this.anim.HasAnimLooped = false;
        }

        /// <summary>
        /// Frames may be fractional. The frame returned by GetFrame is thrown away; the call only
        /// passes the advanced state to GetAnimByType.
        /// </summary>
        public void Animate(double frames) {
            this.anim.Frame += frames;
            this.GetFrame();
        }

        protected virtual Color GetEntityColor(double alpha) {
            return this.Pal.ToColor(alpha);
        }

        /// <summary>
        /// Subclasses can override this to choose frames differently; Draw, GetSize and Animate all
        /// go through it.
        /// </summary>
        protected virtual ISpriteFrame GetFrame() {
            return this.sprite.GetAnimByType(this.Animation, this.anim, this.Carrying);
        }

        /// <summary>
        /// Does nothing without a sprite. Mirror flips horizontally only when the sprite allows
        /// mirroring, while Flipped always flips vertically. Asking for the palette batch ends any
        /// standard batch that is open.
        /// </summary>
        public void Draw() {
            if (this.sprite != null) {
                Color col = this.GetEntityColor(this.Opacity);

                ISpriteFrame fr = this.GetFrame();

                SpriteEffects flip = (this.Mirror && this.sprite.CanMirror ? SpriteEffects.FlipHorizontally : SpriteEffects.None)
                    | (this.Flipped ? SpriteEffects.FlipVertically : SpriteEffects.None);

                game.GetBatch(SpriteBatchState.ActivePalette).Draw(

                    fr,
            
                    this.Position - new Vector2(fr.Width / 2, fr.Height) + RenderOffset,
                    col,
                    (float) Rotation,
                    OriginOffset,
                    Scale,
                    flip,
                    (float) Depth);
            }
        }

        /// <summary>
        /// Calls GetFrame, so a subclass override affects the reported source size.
        /// </summary>
        public SizeInfo GetSize() {
            if (sprite == null) {
                return new SizeInfo();
            } else {
                ISpriteFrame fr = GetFrame();
                return new SizeInfo(sprite.SizeX, sprite.SizeY, fr.Width, fr.Height);
            }
        }

        public AnimType Animation { get; set; }

        public bool Mirror { get; set; }

        public bool Flipped { get; set; }

        public bool Carrying { get; set; }

        /// <summary>
        /// Vector2 is rebuilt as a whole, so setting X keeps the current Y.
        /// </summary>
        public double X { get => this.Position.X; set => this.Position = new Vector2(value, this.Position.Y); }

        public double Y { get => this.Position.Y; set => this.Position = new Vector2(this.Position.X, value); }

        public Palette Pal { get; set; }

        public Vector2 RenderOffset { get; set; }

        public bool HasAnimLooped {
            get => this.anim.HasAnimLooped;
        }

        public double Opacity { get; set; }

        public double Rotation { get; set; }

        public double Depth { get; set; }

        public Vector2 OriginOffset { get; set; }

        public SizeF Scale { get; set; }
    }

    public abstract class MiniGame {
        /// <summary>
        /// The constants below are compile-time values, so listing them before their declarations
        /// still fills the list with all six flag strings.
        /// </summary>
        public static readonly List<string> AllGameFlags = new() {
            HauntedHeistFlag,
            BeetleDashFlag,
            BarkanoidFlag,
            TenguThumpFlag,
            MagmaMarathonFlag,
            KappaQuestFlag
        };

        public const string HauntedHeistFlag = "HauntedHeistUnlocked";

        public const string BeetleDashFlag = "BeetleDashUnlocked";

        public const string BarkanoidFlag = "BarkanoidUnlocked";

        public const string TenguThumpFlag = "TenguThumpUnlocked";

        public const string MagmaMarathonFlag = "MagmaMarathonUnlocked";

        public const string KappaQuestFlag = "KappaQuestUnlocked";

        /// <summary>
        /// The Begin mode currently open on Parent.Batch. GetBatch, EndBatch and the drawing
        /// helpers read it and update it.
        /// </summary>
        private SpriteBatchState spriteBatchState;

        [ThreadStatic]
        private static ScreenString _screenStr;

        public IMiniGameParent Parent { get; set; }

        /// <summary>
        /// Returns null for any string that is not one of the six flags.
        /// </summary>
        public static string GetGameDescriptionFromFlag(string flag) {
            switch (flag) {
                case HauntedHeistFlag:
                    return GUI.ArcadeRectFooter.HauntedHeistDesc;
                case BeetleDashFlag:
                    return GUI.ArcadeRectFooter.BeetleDashDesc;
                case BarkanoidFlag:
                    return GUI.ArcadeRectFooter.BarkanoidDesc;
                case TenguThumpFlag:
                    return GUI.ArcadeRectFooter.TenguThumpDesc;
                case MagmaMarathonFlag:
                    return GUI.ArcadeRectFooter.MagmaMarathonDesc;
                case KappaQuestFlag:
                    return GUI.ArcadeRectFooter.KappaQuestDesc;
                default:
                    return null;
            }

        }

        /// <summary>
        /// Holds the input seen at the last EndRender; the constructor starts every control as not
        /// pressed.
        /// </summary>
        private Dictionary<Controls, bool> lastInput = new Dictionary<Controls, bool>();

        public MiniGame() {
            foreach(Controls c in ControlsExtensionMethods.ControlValues) {
                this.lastInput[c] = false;
            }
        }

        /// <summary>
        /// Creates the string on first access, and on every access sets its font back to the main
        /// font.
        /// </summary>
        private static ScreenString screenStr {
            get {
                _screenStr = _screenStr ?? Core.MakeDefaultScreenString(true);
                _screenStr.Font = Core.MainFont;
                return _screenStr;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Texture GetResourceImage(string file) {
            return Assets.GetMiniGameResource<Texture>(file);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Franca.Audio.Sound GetResourceSound(string file) {
            return Assets.GetMiniGameResource<Franca.Audio.Sound>(file);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Franca.Audio.Music GetResourceMusic(string file) {
            return Assets.GetMiniGameResource<Franca.Audio.Music>(file);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TileMap GetResourceTileMap(string file) {
            // Wraps the loaded Map in a new TileMap on every call.
            return new TileMap(Assets.GetMiniGameResource<Map>(file));
        }

        /// <summary>
        /// Gets a raw text asset as a string.
        /// </summary>
        /// <param name="file">Asset name</param>
        /// <returns>Text asset value</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetResourceText(string file) {
            return Assets.GetMiniGameResource<string>(file);
        }

        /// <summary>
        /// Gets a raw binary asset.
        /// </summary>
        /// <param name="file">Asset name</param>
        /// <returns>Binary asset value</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public BinaryData GetResourceBinary(string file) {
            return Assets.GetMiniGameResource<BinaryData>(file);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public MiniGameSprite MakeSprite(SpriteType type) {
            // The SpriteType value is cast straight to AssetType, so the two enums must share
            // numbering for the sprite to resolve.
            return new MiniGameSprite(this, Assets.Get<ISprite>((AssetType) type));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public MiniGameSprite MakeSprite(AssetType type) {
            return new MiniGameSprite(this, Assets.Get<ISprite>(type));
        }

        /// <summary>
        /// Pressed this frame compared with LastInput: Input true and LastInput false means the
        /// press just started.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Input(Controls type) {
            return this.Parent.GetInput(type);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool LastInput(Controls type) {
            return this.lastInput.TryGetValue(type, out bool ret) && ret;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsKeyRepeat(Controls type) {
            return Parent.IsKeyRepeat(type);
        }

        /// <summary>
        /// Must be called after all drawing in a frame. It closes any open batch and copies each
        /// control's current state into lastInput, which LastInput reads during the next frame.
        /// </summary>
        public void EndRender() {
            this.EndBatch();
            foreach(Controls c in ControlsExtensionMethods.ControlValues) {
                this.lastInput[c] = this.Parent.GetInput(c);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void EndBatch() {
            // Does nothing when no batch is open, so it can be called repeatedly.
            if (this.spriteBatchState != SpriteBatchState.Inactive) {
                this.Parent.Batch.End();
                this.spriteBatchState = SpriteBatchState.Inactive;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public SpriteBatch GetBatch(SpriteBatchState state) {
            var batch = this.Parent.Batch;
            if (this.spriteBatchState != state) {
                if (state == SpriteBatchState.ActiveStandard) {
                    if (this.spriteBatchState != SpriteBatchState.Inactive) {
                        batch.End();
                    }
                    batch.Begin(BatchSortMode.Deferred, TextureFilter.Point);
                } else if (state == SpriteBatchState.ActivePalette) {
                    if (this.spriteBatchState != SpriteBatchState.Inactive) {
                        batch.End();
                    }
                    batch.BeginPalette();
                } else {
                    batch.End();
                }

                this.spriteBatchState = state;
            }
            return batch;
        }

        public void DrawSprite(MiniGameSprite sprite) {
            sprite.Draw();
        }

        public void DrawTile(Franca.Texture image, int id, int x, int y) {
            this.DrawTile(image, id, x, y, Color.White);
        }

        /// <summary>
        /// Treats the image as a grid of 16-pixel tiles numbered row by row. In a 128-pixel-wide
        /// image there are 8 tiles per row, so id 10 gives column 2 and row 1, which is source (32,
        /// 16, 16, 16).
        /// </summary>
        public void DrawTile(Franca.Texture image, int id, int x, int y, Color color, float z = 0) {
            var batch = GetBatch(SpriteBatchState.ActiveStandard);

            int tilesWide = image.Width / 16;

            int tx = id % tilesWide;
            int ty = id / tilesWide;

            batch.DrawSrc(image, new RectangleF(tx*16, ty*16, 16, 16), new Vector2(x, y), color, z: z);
        }

        public void DrawImage(Franca.Texture image, int x, int y) {
            var batch = this.GetBatch(SpriteBatchState.ActiveStandard);

            batch.Draw(image, new Vector2(x, y), Color.White);
        }

        public void DrawImage(Franca.Texture image, int x, int y, Color color) {
            var batch = this.GetBatch(SpriteBatchState.ActiveStandard);

            batch.Draw(image, new Vector2(x, y), color);
        }

        public void DrawImage(Franca.Texture image, int x, int y, double rot, double originOffsetX, double originOffsetY) {
            var batch = this.GetBatch(SpriteBatchState.ActiveStandard);
            // The origin is the image center moved by the offsets, so rotation turns around that
            // point.
            var origin = new Vector2(image.Width / 2d + originOffsetX, image.Height / 2d + originOffsetY);

            batch.Draw(image, new Vector2(x, y), Color.White, (float) rot, origin, SpriteEffects.None, 0);
        }

        public void DrawImage(Franca.Texture image, int x, int y, double rot, double originOffsetX, double originOffsetY, Color color) {
            var batch = this.GetBatch(SpriteBatchState.ActiveStandard);
            var origin = new Vector2(image.Width / 2d + originOffsetX, image.Height / 2d + originOffsetY);

            batch.Draw(image, new Vector2(x, y), color, (float) rot, origin, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Draw the source rect from an image to a destination point.
        /// </summary>
        /// <param name="image">Image to draw</param>
        /// <param name="source">Source rectangle</param>
        /// <param name="x">Destination X value</param>
        /// <param name="y">Destination Y value</param>
        public void DrawSource(Franca.Texture image, Rectangle source, int x, int y) {
            var batch = this.GetBatch(SpriteBatchState.ActiveStandard);

            batch.DrawSrc(image, source, new Vector2(x, y), Color.White);
        }

        /// <summary>
        /// Draw the source rect from an image to a destination point.
        /// </summary>
        /// <param name="image">Image to draw</param>
        /// <param name="source">Source rectangle</param>
        /// <param name="x">Destination X value</param>
        /// <param name="y">Destination Y value</param>
        /// <param name="color">Tinting color</param>
        public void DrawSource(Franca.Texture image, Rectangle source, int x, int y, Color color) {
            var batch = this.GetBatch(SpriteBatchState.ActiveStandard);

            batch.DrawSrc(image, source, new Vector2(x, y), color);
        }

        /// <summary>
        /// Draw the source rect from an image to a destination point.
        /// </summary>
        /// <param name="image">Image to draw</param>
        /// <param name="source">Source rectangle</param>
        /// <param name="x">Destination X value</param>
        /// <param name="y">Destination Y value</param>
        /// <param name="rot">Rotation</param>
        /// <param name="originOffsetX">Origin offset X value</param>
        /// <param name="originOffsetY">Origin offset Y value</param>
        public void DrawSource(Franca.Texture image, Rectangle source, int x, int y, double rot, double originOffsetX, double originOffsetY) {
            var batch = this.GetBatch(SpriteBatchState.ActiveStandard);
            // The origin is the center of the source rectangle moved by the offsets.
            var origin = new Vector2(source.Width / 2d + originOffsetX, source.Height / 2d + originOffsetY);

            batch.DrawSrc(image, source, new Vector2(x, y), Color.White, (float) rot, origin);
        }

        /// <summary>
        /// Draw the source rect from an image to a destination point.
        /// </summary>
        /// <param name="image">Image to draw</param>
        /// <param name="source">Source rectangle</param>
        /// <param name="x">Destination X value</param>
        /// <param name="y">Destination Y value</param>
        /// <param name="rot">Rotation</param>
        /// <param name="originOffsetX">Origin offset X value</param>
        /// <param name="originOffsetY">Origin offset Y value</param>
        /// <param name="color">Tinting color</param>
        public void DrawSource(Franca.Texture image, Rectangle source, int x, int y, double rot, double originOffsetX, double originOffsetY, Color color) {
            var batch = this.GetBatch(SpriteBatchState.ActiveStandard);
            var origin = new Vector2(source.Width / 2d + originOffsetX, source.Height / 2d + originOffsetY);

            batch.DrawSrc(image, source, new Vector2(x, y), color, (float) rot, origin);
        }

        /// <summary>
        /// Draw the source rect from an image to a destination rectangle.
        /// </summary>
        /// <param name="image">Image to draw</param>
        /// <param name="source">Source rectangle</param>
        /// <param name="dest">Destination rectangle</param>
        public void DrawScaled(Franca.Texture image, Rectangle source, Rectangle dest) {
            // A negative width or height is made positive and replaced by a flip flag. Left and
            // Top stay the same, so dest (50, 10, -20, 16) draws across 50 to 70 mirrored, not
            // across 30 to 50.
            var batch = this.GetBatch(SpriteBatchState.ActiveStandard);

            var flip = SpriteEffects.None;
            if (dest.Width < 0) {
                dest = new Rectangle(dest.Left, dest.Top, -dest.Width, dest.Height);
                flip |= SpriteEffects.FlipHorizontally;
            }
            if (dest.Height < 0) {
                dest = new Rectangle(dest.Left, dest.Top, dest.Width, -dest.Height);
                flip |= SpriteEffects.FlipVertically;
            }

            batch.DrawSrc(image, source, dest, Color.White, flip);
        }

        /// <summary>
        /// Draw the source rect from an image to a destination rectangle.
        /// </summary>
        /// <param name="image">Image to draw</param>
        /// <param name="source">Source rectangle</param>
        /// <param name="dest">Destination rectangle</param>
        /// <param name="color">Tinting color</param>
        public void DrawScaled(Franca.Texture image, Rectangle source, Rectangle dest, Color color) {
            var batch = this.GetBatch(SpriteBatchState.ActiveStandard);

            var flip = SpriteEffects.None;
            if (dest.Width < 0) {
                dest = new Rectangle(dest.Left, dest.Top, -dest.Width, dest.Height);
                flip |= SpriteEffects.FlipHorizontally;
            }
            if (dest.Height < 0) {
                dest = new Rectangle(dest.Left, dest.Top, dest.Width, -dest.Height);
                flip |= SpriteEffects.FlipVertically;
            }

            batch.DrawSrc(image, source, dest, color, flip);
        }

        /// <summary>
        /// Draw the source rect from an image to a destination rectangle.
        /// </summary>
        /// <param name="image">Image to draw</param>
        /// <param name="source">Source rectangle</param>
        /// <param name="dest">Destination rectangle</param>
        public void DrawScaled(Franca.Texture image, RectangleF source, RectangleF dest) {
            var batch = this.GetBatch(SpriteBatchState.ActiveStandard);

            var flip = SpriteEffects.None;
            if (dest.Width < 0) {
                dest = new RectangleF(dest.Left, dest.Top, -dest.Width, dest.Height);
                flip |= SpriteEffects.FlipHorizontally;
            }
            if (dest.Height < 0) {
                dest = new RectangleF(dest.Left, dest.Top, dest.Width, -dest.Height);
                flip |= SpriteEffects.FlipVertically;
            }

            batch.DrawSrc(image, source, dest, Color.White, flip);
        }

        /// <summary>
        /// Draw the source rect from an image to a destination rectangle.
        /// </summary>
        /// <param name="image">Image to draw</param>
        /// <param name="source">Source rectangle</param>
        /// <param name="dest">Destination rectangle</param>
        /// <param name="color">Tinting color</param>
        public void DrawScaled(Franca.Texture image, RectangleF source, RectangleF dest, Color color) {
            var batch = this.GetBatch(SpriteBatchState.ActiveStandard);

            var flip = SpriteEffects.None;
            if (dest.Width < 0) {
                dest = new RectangleF(dest.Left, dest.Top, -dest.Width, dest.Height);
                flip |= SpriteEffects.FlipHorizontally;
            }
            if (dest.Height < 0) {
                dest = new RectangleF(dest.Left, dest.Top, dest.Width, -dest.Height);
                flip |= SpriteEffects.FlipVertically;
            }

            batch.DrawSrc(image, source, dest, color, flip);
        }

        /// <summary>
        /// Draw the source rect from an image to a destination rectangle.
        /// </summary>
        /// <param name="image">Image to draw</param>
        /// <param name="source">Source rectangle</param>
        /// <param name="dest">Destination rectangle</param>
        /// <param name="rot">Rotation</param>
        /// <param name="originOffsetX">Origin offset X value</param>
        /// <param name="originOffsetY">Origin offset Y value</param>
        public void DrawScaled(Franca.Texture image, RectangleF source, RectangleF dest, double rot, double originOffsetX, double originOffsetY) {
            var batch = this.GetBatch(SpriteBatchState.ActiveStandard);
            // The origin is taken from dest before the sign change below, so a negative width or
            // height gives a negative half-size term here.
            var origin = new Vector2(dest.Width / 2 + originOffsetX, dest.Height / 2 + originOffsetY);

            SpriteEffects flip = SpriteEffects.None;
            if (dest.Width < 0) {
                dest = new RectangleF(dest.Left, dest.Top, -dest.Width, dest.Height);
                flip |= SpriteEffects.FlipHorizontally;
            }
            if (dest.Height < 0) {
                dest = new RectangleF(dest.Left, dest.Top, dest.Width, -dest.Height);
                flip |= SpriteEffects.FlipVertically;
            }

            batch.DrawSrc(image, source, dest, Color.White, (float) rot, origin, flip, 0);
        }

        /// <summary>
        /// Draw the source rect from an image to a destination rectangle.
        /// </summary>
        /// <param name="image">Image to draw</param>
        /// <param name="source">Source rectangle</param>
        /// <param name="dest">Destination rectangle</param>
        /// <param name="rot">Rotation</param>
        /// <param name="originOffsetX">Origin offset X value</param>
        /// <param name="originOffsetY">Origin offset Y value</param>
        /// <param name="color">Color</param>
        /// <param name="z">Z layer</param>
        public void DrawScaled(Franca.Texture image, RectangleF source, RectangleF dest, double rot, double originOffsetX, double originOffsetY, Color color, float z = 0) {
            var batch = this.GetBatch(SpriteBatchState.ActiveStandard);
            // As in the overload above, the origin uses dest's sizes before they are made
            // positive.
            var origin = new Vector2(dest.Width / 2 + originOffsetX, dest.Height / 2 + originOffsetY);

            SpriteEffects flip = SpriteEffects.None;
            if (dest.Width < 0) {
                dest = new RectangleF(dest.Left, dest.Top, -dest.Width, dest.Height);
                flip |= SpriteEffects.FlipHorizontally;
            }
            if (dest.Height < 0) {
                dest = new RectangleF(dest.Left, dest.Top, dest.Width, -dest.Height);
                flip |= SpriteEffects.FlipVertically;
            }

            batch.DrawSrc(image, source, dest, color, (float) rot, origin, flip, z);
        }

        /// <summary>
        /// Draw a rectangle.
        /// </summary>
        /// <param name="dest">Destination rectangle</param>
        public void DrawRect(Rectangle dest, Color color, float z = 0) {
            var batch = this.GetBatch(SpriteBatchState.ActiveStandard);

            batch.DrawRectangle(dest, color, z);
        }

        /// <summary>
        /// Uses the theme text and stroke colors and wraps within the screen area to the right of
        /// and below (x, y).
        /// </summary>
        public void DrawText(int x, int y, string text) {
            this.DrawText(Core.Colors.TextColor, Core.Colors.TextStroke, x, y, text);
        }

        public void DrawTextCentered(int x, int y, string text) {
            this.DrawTextCentered(Core.Colors.TextColor, Core.Colors.TextStroke, x, y, text);
        }

        public void DrawText(Color textColor, Color strokeColor, int x, int y, string text) {
            this.DrawText(textColor, strokeColor, x, y, Core.ScreenWidth - x, Core.ScreenHeight - y, TextAlign.TopLeft, true, text);
        }

        /// <summary>
        /// Passes zero width and height and turns wrapping off, so the text is centered on x in a
        /// single unbounded layout.
        /// </summary>
        public void DrawTextCentered(Color textColor, Color strokeColor, int x, int y, string text) {
            this.DrawText(textColor, strokeColor, x, y, 0, 0, new TextAlign(HAlign.Center, VAlign.Top), false, text);
        }

        public void DrawText(Color textColor, Color strokeColor, int x, int y, int width, int height, TextAlign align, bool wordWrap, string text) {
            // Ends the sprite batch first, because the screen string draws itself and does not go
            // through GetBatch.
            this.EndBatch();

            // Left-aligned text moves right one pixel and loses one pixel of width.
            if (align.Horizontal == HAlign.Left) {
                x++;
                width--;
            }

            var str = screenStr;

            str.Font = Core.MainFont;
            str.Wrapped = wordWrap;

            // Binds are expanded before wrapping, so line breaks are measured on the text that is
            // actually shown.
            str.Value = StringMacros.ProcessBinds(text);
            str.MaxHeight = height;
            str.MaxWidth = width;

            str.WordWrap();

            str.Draw(new Vector2(x, y), textColor, true, strokeColor, align: align);
        }

        public virtual void Accept() {
            // do nothing
        }

        public virtual void Cancel() {
            // do nothing
        }

        public virtual void Menu3() {
            // do nothing
        }

        public virtual void Navigate(InputDirection dir) {
            // do nothing
        }

        public virtual void Update() {
            // do nothing
        }

        public virtual void Render() {
            // do nothing
        }

        public void Clear() {
            this.Clear(Color.Black);
        }

        /// <summary>
        /// The batch is ended first so nothing queued is drawn after the clear.
        /// </summary>
        public void Clear(Color color, bool clearDepth = true) {
            this.EndBatch();
            this.Parent.Clear(color, clearDepth);
        }

        public void ClearDepth() {
            this.EndBatch();
            this.Parent.ClearDepth();
        }

        private bool hasExited;

        /// <summary>
        /// The hasExited guard means CloseMiniGame is called at most once, however many times Exit
        /// runs.
        /// </summary>
        public virtual void Exit() {
            if (this.hasExited) {
                return;
            }

            this.Parent.CloseMiniGame();
            this.hasExited = true;
        }

        public virtual void Stop() {
            // do nothing
        }

        /// <summary>
        /// Each constructor fills exactly one field, so Asset or File is set and the other stays
        /// null.
        /// </summary>
        public class MiniGameResource {
            public IAsset Asset;

            public FileResult File;

            public MiniGameResource(IAsset asset) {
                this.Asset = asset;
            }

            public MiniGameResource(FileResult file) {
                this.File = file;
            }
        }


        /// <summary>
        /// Sounds and music lose a trailing ".ogg" in any letter case, so "Jump.OGG" loads as
        /// "Jump". Text and binary files are resolved under ContentRoot only when isBuiltin is
        /// true. Tile maps are loaded as mini game maps, not as background or root maps. Any other
        /// type throws.
        /// </summary>
        public static MiniGameResource LoadResource(ContentManager content, MiniGameResourceType type, string file, bool isBuiltin = false) {
            switch (type) {
                case MiniGameResourceType.Image:
                    return new MiniGameResource(content.LoadTexture(file, isStatic: true, cacheByPath: false, premultiply: false));
                case MiniGameResourceType.Sound:
                    if (file.ToLowerInvariant().EndsWith(".ogg")) {
                        file = file.Substring(0, file.Length - ".ogg".Length);
                    }
                    return new MiniGameResource(content.LoadSound(file, Audio.Effects));
                case MiniGameResourceType.Music:
                    if (file.ToLowerInvariant().EndsWith(".ogg")) {
                        file = file.Substring(0, file.Length - ".ogg".Length);
                    }
                    return new MiniGameResource(content.LoadMusic(file, Audio.Music));
                case MiniGameResourceType.TileMap:
                    return new MiniGameResource(content.LoadMap(file, false, true, false));
                case MiniGameResourceType.Text:
                    return new MiniGameResource(File.Load<TextFile>(isBuiltin ? Platform.CombinePaths(content.ContentRoot, file) : file, null, file));
                case MiniGameResourceType.Binary:
                    return new MiniGameResource(File.Load<BinaryData>(isBuiltin ? Platform.CombinePaths(content.ContentRoot, file) : file, null, file));
                default:
                    throw new NotImplementedException($"Invalid mini game resource type: {type.GetName()}");
            }
        }

        /// <summary>
        /// An unloaded file gives null. A text file gives its contents string and a binary file
        /// gives its BinaryData; any other loaded result type throws.
        /// </summary>
        public static object FileToAsset(FileResult file) {
            if (file.Loaded) {
                if (file is FileResult<TextFile> text) {
                    return text.Value.Contents;
                } else if (file is FileResult<BinaryData> data) {
                    return data.Value;
                } else {
                    throw new NotImplementedException($"Invalid mini game resource type after load: {file.GetType().FullName}");
                }
            } else {
                return null;
            }
        }
    }
}
