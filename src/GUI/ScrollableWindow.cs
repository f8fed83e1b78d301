/*
 * Tracks a cursor in a list longer than the rows its window shows, and draws arrows hinting at
 * hidden rows. ScrollableWindowState is an immutable pair: the selected index and View, the first
 * visible index. It can be saved to and loaded from BinJson. MoveCursor steps the selection with
 * wrap-around, slides View so the selection stays among the visible rows, and replaces the
 * caller's state through ref. DrawScrollIndicators reads the same state to decide whether rows are
 * hidden above or below. The collection, array and WindowRect overloads reduce to the count and
 * Rectangle forms, and a null collection counts as zero items.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Franca;

using RalsaFen.Dialogue;

namespace RalsaFen.GUI {

    public readonly struct ScrollableWindowState : ISavable, ILoadable<ScrollableWindowState> {

        /// <summary>
        /// Index of the highlighted item in the whole list, not within the visible rows.
        /// </summary>
        public readonly int Selected;

        /// <summary>
        /// Index of the first item shown; MoveCursor keeps Selected within View to View + visible -
        /// 1.
        /// </summary>
        public readonly int View;

        public ScrollableWindowState(int selected, int view) {
            Selected = selected;
            View = view;
        }

        public override string ToString() {
            return $"({Selected}, {View})";
        }

        public void Save(BinJsonWriter writer) {
            using (var o = writer.OpenObject()) {
                writer.Write("Selected", Selected);
                writer.Write("View", View);
            }
        }

        /// <summary>
        /// A non-object value loads as the default state (0, 0). The method ignores the instance it
        /// is called on and only builds a new state.
        /// </summary>
        public ScrollableWindowState Load(JVal json) {
            if (!json.IsObject) return new ScrollableWindowState();
            int selected = json.GetInt("Selected");
            int view = json.GetInt("View");
            return new ScrollableWindowState(selected, view);
        }

        /// <summary>
        /// Position of the selection within the visible rows. For example, Selected 7 with View 5
        /// gives 2.
        /// </summary>
        public int Relative => Selected - View;
    }

    public static class ScrollableWindow {

        public static bool MoveCursor(
            ref ScrollableWindowState state,
            ICollection               collection,
            int                       visible,
            InputDirection            direction) {
            return MoveCursor(ref state, collection?.Count ?? 0, visible,
                direction);
        }

        public static bool MoveCursor(
            ref ScrollableWindowState state,
            Array                     array,
            int                       visible, 
            InputDirection            direction) {
            return MoveCursor(ref state, array?.Length ?? 0, visible,
                direction);
        }

        public static bool MoveCursor(
            ref ScrollableWindowState state,
            int                       count,
            int                       visible,
            InputDirection            direction) {

            // A missing direction or an empty list returns false and leaves the state untouched.
            if (direction == InputDirection.None || count == 0)
                return false;
            var selected = state.Selected;
            var view = state.View;

            // Left acts like Up and Right like Down; stepping past either end wraps to the other.
            // Any other direction keeps the selected index but still recomputes the view and
            // returns true.
            switch (direction) {
                case InputDirection.Up:
                case InputDirection.Left:
                    selected--;
                    if (selected < 0) 
                        selected = count - 1;
                    break;
                case InputDirection.Right:
                case InputDirection.Down:
                    selected++;
                    if (selected >= count) 
                        selected = 0;
                    break;
            }

            // The clamp covers a state whose Selected was already outside 0 to count - 1 before
            // the move.
            selected = Calc.Clamp(selected, 0, count-1);
            // For example, with visible 4 and View 0, moving to 4 gives View 4 - 4 + 1 = 1,
            // showing rows 1 to 4. Wrapping up from 0 with count 10 selects 9 and sets View to 6.
            // Wrapping down from 9 back to 0 resets View to 0.
            if (selected - view >= visible) 
                view = (selected - visible) + 1;
            else if (selected < view) 
                view = selected;
            state = new ScrollableWindowState(selected, view);
            // True means the state was rebuilt, even if it holds the same values.
            return true;
        }

        public static void DrawScrollIndicators(
            SpriteBatch               batch,
            ScrollableWindowState     scroll,
            WindowRect                rect, 
            int                       x, 
            int                       y,
            ICollection               collection,
            int                       visibleRows) {
            DrawScrollIndicators(batch, scroll, rect, x, y, collection?.Count ?? 0,
                visibleRows);
        }

        public static void DrawScrollIndicators(
            SpriteBatch               batch,
            ScrollableWindowState     scroll,
            WindowRect                rect, 
            int                       x, 
            int                       y,
            Array                     array,
            int                       visibleRows) {
            DrawScrollIndicators(batch, scroll, rect, x, y, array?.Length ?? 0,
                visibleRows);
        }

        public static void DrawScrollIndicators(
            SpriteBatch               batch,
            ScrollableWindowState     scroll,
            WindowRect                rect, 
            int                       x, 
            int                       y,
            int                       count,
            int                       visibleRows) {
            // WindowRect sizes are in tiles, so they are converted to a pixel rectangle anchored
            // at the given x and y.
            DrawScrollIndicators(batch, scroll, 
                new Rectangle(x, y, rect.Rect.Width * Core.TileSize, rect.Rect.Height * Core.TileSize),
                count, visibleRows);
        }


        public static void DrawScrollIndicators(

            SpriteBatch               batch,
            ScrollableWindowState     scroll,
            Rectangle                 rectangle, 
            ICollection               collection,
            int                       visibleRows) {
            DrawScrollIndicators(batch, scroll, rectangle, collection?.Count ?? 0,
                visibleRows);
        }

        public static void DrawScrollIndicators(
            SpriteBatch               batch,
            ScrollableWindowState     scroll,
            Rectangle                 rectangle, 
            Array                     array,
            int                       visibleRows) {
            DrawScrollIndicators(batch, scroll, rectangle, array?.Length ?? 0,
                visibleRows);
        }

        public static void DrawScrollIndicators(
            SpriteBatch               batch,
            ScrollableWindowState     scroll,
            Rectangle                 rectangle, 
            int                       count,
            int                       visibleRows) {

            // An empty list draws no arrows.
            if (count == 0)
                return;

            SubTexture up = null, down = null;

            // The up arrow shows when rows are hidden above the view. The down arrow shows when
            // View + visibleRows < count; for example, count 10, View 6 and 4 visible rows shows
            // no down arrow.
            if (scroll.View > 0 ) 
                up = Assets.Get<SubTexture>(AssetType.AdvanceCursorUp);
            if (scroll.View + visibleRows < count)
                down = Assets.Get<SubTexture>(AssetType.AdvanceCursorDown);

            if (up != null || down != null) {
                // The offset comes from real time through the dialog box cursor helper. It is
                // subtracted for the up arrow and added for the down arrow, so the two bob in
                // opposite directions.
                int cursorOffset = DialogBox.GetCursorOffset(Time.Real);
                // The arrows are drawn in a Begin/End pair of their own, only when at least one of
                // them is needed.
                batch.Begin(BatchSortMode.Deferred);
                if (up != null) {
                    // Sits 6 pixels in from the right edge, centred on the top edge and nudged 4
                    // pixels down.
                    batch.Draw(up,
                        new Vector2(
                            rectangle.Right - up.Width - 6, 
                            rectangle.Top - up.Height / 2d - cursorOffset + 4),
                        Color.White);
                }
                if (down != null) {
                    // Mirrors the up arrow on the bottom edge, nudged 4 pixels up.
                    batch.Draw(down,
                        new Vector2(
                            rectangle.Right - down.Width - 6,
                            rectangle.Bottom - down.Height / 2d + cursorOffset - 4),
                        Color.White);
                }
                batch.End();
            }
        }
    }
}
