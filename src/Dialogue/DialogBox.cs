/*
 * Draws a dialogue box horizontally centred on screen at a caller-given y, in four passes:
 * background, revealed text, portrait and advance cursor. Every layout rectangle comes from the
 * size of the portrait-style Background frame via GetBgRect. GetTextRect and GetPortraitRect split
 * that area into a text part and an 80-pixel portrait strip, which sits on the left or, when
 * mirrored, on the right. Render wraps the text into a shared static ScreenString unless the
 * caller passes one in. It then draws up to LinesPerBox lines from firstLineIndex, with only the
 * first `length` characters shown.
 */
using System;
using System.Linq;
using Franca;
using Franca.Gui;
using RalsaFen.GUI;
using RalsaFen.Sprites;

namespace RalsaFen.Dialogue
{
    public static class DialogBox
    {
        /// <summary>
        /// Number of wrapped lines shown at once; RenderText clamps to this.
        /// </summary>
        public const int LinesPerBox = 3;

        /// <summary>
        /// Width in pixels of the portrait strip; it is also removed from the text width when a
        /// portrait is shown.
        /// </summary>
        const int portraitOffset = 80;
        const int borderThickness = 4;
        const int textPaddingW = 6;
        const int textPaddingH = 4;

        /// <summary>
        /// Animation state shared by both background frame lookups; it is created empty in the
        /// static constructor.
        /// </summary>
        private static AnimState boxState;
        /// <summary>
        /// Start point for the cursor's bobbing wave; it is reset to zero whenever no cursor is
        /// drawn.
        /// </summary>
        private static TimeSpan cursorStartTime;
        private static ScreenString _screenStr;

        /// <summary>
        /// Created lazily on first use; the font is reassigned to Core.MainFont on every access.
        /// </summary>
        private static ScreenString screenStr
        {
            get
            {
                _screenStr = _screenStr ?? Core.MakeDefaultScreenString(true);
                _screenStr.Font = Core.MainFont;
                return _screenStr;
            }
        }

        static DialogBox()
        {
            boxState = new()
            {
            };
        }

        private static void RenderBox(SpriteBatch batch, int y, DialogState state)
        {
            var bgRect = GetBgRect(y);
            // The portrait-less background frame is used only when the portrait has no texture.
            var plainBg = state.Portrait.Texture != null ? Background : BackgroundNoPortrait;

            var bg = state.Character.CustomBackground ?? plainBg;
            // A custom background is centred on the plain frame and bottom-aligned to it, then
            // shifted by the character's offset. For example, plain 300x80 and custom 320x100
            // moves it 10 px left and 20 px up.
            var pos = new Vector2(bgRect.Location.X - ((bg.Width - plainBg.Width) / 2) + state.Character.BackgroundOffset.X, bgRect.Location.Y - (bg.Height - plainBg.Height) + state.Character.BackgroundOffset.Y);

            var pal = state.Character.DialogBoxPal;

            // The default palette is replaced with Core's NPC dialog palette.
            if (pal == Palette.DefaultPalette)
                pal = Core.GetNpcDialogPalette();
            
            batch.BeginPalette();
            batch.Draw(bg, pos, pal.ToColor(1), state.Mirror ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0f);
            batch.End();

            // Runs after End, so the character's decorations are drawn over the background at the
            // same position and mirroring.
            state.Character.DecorateDialogBoxBackground(batch, pos, state.Mirror);
        }

        private static void RenderPortrait(SpriteBatch batch, int y, DialogState state)
        {
            if (state.Portrait.Texture == null)
                return;

            var portRect = GetPortraitRect(y, state);
            // Centred horizontally in the portrait strip, rounding toward the end when mirrored
            // and toward the start otherwise. Bottom-aligned, so a portrait taller than the strip
            // extends upward.
            var pos = new Vector2(portRect.Left + Calc.Center(portRect.Width, state.Portrait.Texture.Width, state.Mirror ? CenterOptions.TowardsEnd : CenterOptions.TowardsStart), portRect.Bottom - state.Portrait.Texture.Height);

            batch.Begin(BatchSortMode.Deferred, TextureFilter.Point, TextureWrap.Point, null);
            batch.Draw(state.Portrait.Texture, pos, Color.White, state.Mirror ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0f);
            batch.End();
        }

        private static void RenderText(SpriteBatch batch, int y, DialogState state, ScreenString str, int length, int firstLineIndex)
        {
            if (length <= 0)
                return;

            // The reveal length can't exceed the wrapped string's length.
            length = Math.Min(str.Value.Length, length);

            var textRect = GetTextRect(y, state);
            var spacing = str.Font.GetFontMetrics(str.Size, 1, false, false).Linespace;

            // Counts the lines left after firstLineIndex, limited to 0..LinesPerBox; e.g. 5 lines
            // from index 3 gives 2.
            int renLines = Calc.Clamp(str.Lines.Count - firstLineIndex, 0, LinesPerBox);

            var strSize = new Size(Calc.Floor(str.Width), Calc.Floor(str.Height));
            // Centred horizontally on the whole string's width and vertically on the height of the
            // visible lines, then moved 2 px down.
            var textArea = new Rectangle(textRect.Left + (int)Calc.Center(textRect.Width, strSize.Width, CenterOptions.TowardsStart), textRect.Top + (int)Calc.Center(textRect.Height, spacing * renLines, CenterOptions.TowardsStart) + 2,
                strSize.Width, strSize.Height / str.Lines.Count);

            // The origin moves up one linespace per skipped line, so line firstLineIndex lands at
            // the top of the area.
            var pos = (Vector2)textArea.Location - new Vector2(0, spacing * firstLineIndex);

            for (int i = 0; i < renLines; i++)
            {
                var line = str.Lines[firstLineIndex + i];
                // Characters of this line inside the reveal length; e.g. length 25 and a line at
                // index 20 with 12 chars draws 5, while a line at index 30 goes negative and is
                // skipped.
                int doLength = Math.Min(length - line.Index, line.Value.Length);
                
                if (doLength > 0)
                {
                    str.Draw(pos, Core.Colors.TextColor, true, Core.Colors.TextStroke, null, null, null, line.Index, doLength);
                }
            }
        }

        public static int GetCursorOffset(TimeSpan time)
        {
            // Pixel offset taken from a wave over elapsed time, doubled and rounded;
            // RenderScrollNext uses it for the bob.
            return Calc.Round(Calc.Wave(time, 15) * 2);
        }

        private static void RenderScrollNext(SpriteBatch batch, int y, DialogState state, bool showScroll, bool showNext)
        {
            if (!showScroll && !showNext)
            {
                cursorStartTime = TimeSpan.Zero;
                return;
            }

            // The phase is measured from cursorStartTime, which the early return above resets.
            int offset = GetCursorOffset(Time.Real - cursorStartTime);
            var cScroll = Assets.Get<SubTexture>(AssetType.AdvanceCursorDown);
            var cNext = Assets.Get<SubTexture>(AssetType.AdvanceCursorNext);
            var textRect = GetTextRect(y, state);
            // Anchored 16 px left of the text rectangle's right edge and 2 px above its bottom.
            var pos = new Vector2(textRect.Right - 16, textRect.Bottom - 2);

            batch.Begin(BatchSortMode.Deferred, TextureFilter.Point, TextureWrap.Point, null);

            // When both flags are set, only the "next" cursor is drawn, and it bobs horizontally;
            // the scroll cursor bobs vertically.
            if (showNext)
            {
                batch.Draw(cNext, pos + new Vector2(offset, 0), Color.White, SpriteEffects.None, 0f);
            }
            else if (showScroll)
            {
                batch.Draw(cScroll, pos + new Vector2(0, offset), Color.White, SpriteEffects.None, 0f);
            }

            batch.End();
        }

        public static void Render(SpriteBatch batch, int y, DialogState state, ScreenString str = null, int length = -1, int firstLineIndex = 0, bool showScroll = false, bool showNext = false)
        {
            // Without a caller string, the shared one is filled and wrapped to a width that
            // depends on the portrait. A string the caller passes in is used unchanged, so it must
            // already be wrapped.
            if (str == null)
            {
                str = screenStr;

                str.MaxWidth = GetTextMaxWidth(state);
                str.Value = state.Text;
                str.WordWrap();
            }

            // A negative length means state.Text's full length, which RenderText then clamps to
            // the string.
            if (length < 0)
                length = state.Text.Length;

            // The draw order puts the portrait over the text and the cursor over everything.
            RenderBox(batch, y, state);
            RenderText(batch, y, state, str, length, firstLineIndex);
            RenderPortrait(batch, y, state);
            RenderScrollNext(batch, y, state, showScroll, showNext);
        }

        public static int GetTextMaxWidth(DialogState state)
        {
            return GetTextMaxWidth(state.Portrait.Texture != null);
        }

        public static int GetTextMaxWidth(bool hasPortrait)
        {
            // Uses the background width only, so y is irrelevant; e.g. width 300 gives 200 with a
            // portrait and 280 without.
            int width = GetBgRect(0).Width;

            if (hasPortrait)
                width -= portraitOffset;
            width -= 20;

            return width;
        }

        private static Rectangle GetBgRect(int y)
        {
            var bg = Background;
            // Always sized from the portrait background, even when the no-portrait frame is the
            // one drawn.
            return new((int)Calc.Center(Core.ScreenWidth, bg.Width, CenterOptions.TowardsStart), y, bg.Width, bg.Height);
        }

        private static Rectangle GetTextRect(int y, DialogState state)
        {
            var rect = GetBgRect(y);

            if (state.Portrait.Texture != null)
            {
                if (state.Mirror)
                {
                    // Trims portraitOffset minus borderThickness (76 px) from the portrait side,
                    // which is the right side when mirrored and the left otherwise, then deflates
                    // the result by 10 and 8.
                    rect = Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right - portraitOffset + borderThickness, rect.Bottom);
                }
                else
                {
                    rect = Rectangle.FromLTRB(rect.Left + portraitOffset - borderThickness, rect.Top, rect.Right, rect.Bottom);
                }
            }

            return rect.Deflate(10, 8);
        }

        private static Rectangle GetPortraitRect(int y, DialogState state)
        {
            var rect = GetBgRect(y);

            if (state.Mirror)
            {
                // Takes the portraitOffset-wide strip on the mirrored side, then deflates it by
                // borderThickness.
                rect = Rectangle.FromLTRB(rect.Right - portraitOffset, rect.Top, rect.Right, rect.Bottom);
            }
            else
            {
                rect = Rectangle.FromLTRB(rect.Left, rect.Top, rect.Left + portraitOffset, rect.Bottom);
            }

            return rect.Deflate(borderThickness);
        }

        /// <summary>
        /// These frames are fetched from Assets on each access rather than cached.
        /// </summary>
        public static ISpriteFrame Background => Assets.Get<ISprite>(AssetType.DialogBox).GetIdle(boxState, false);
        public static ISpriteFrame BackgroundNoPortrait => Assets.Get<ISprite>(AssetType.DialogBoxNoPortrait).GetIdle(boxState, false);
        public static Size BackgroundSize
        {
            get
            {
                var bg = Background;
                return new Size(bg.Width, bg.Height);
            }
        }
    }
}
