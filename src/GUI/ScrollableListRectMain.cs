/*
 * Shows a generic scrolling list of labels, each paired by index with an action that Accept runs.
 * Labels and actions arrive as two lists whose references are stored as given, so index i in one
 * must match index i in the other. GetValue, when set, supplies text drawn right-aligned on each
 * row from that row's index and label.
 */
using Franca;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaFen.GUI
{
    public class ScrollableListRectMain : WindowRect
    {
        private ScrollableWindowState scroll;

        private List<string> options;

        private List<Action> actions;

        /// <summary>
        /// Called with the absolute row index and the label; when it is null, each row's value is
        /// empty.
        /// </summary>
        public Func<int, string, string>? GetValue;
        #region Help

        public virtual string HelpText => OptionsRectMain.RebindHelp;

        #endregion

        public ScrollableListRectMain(int width, int height, List<string> options, List<Action> actions)
            : base(0, 0, width, height)
        {
            this.options = options;
            this.actions = actions;
        }

        public override void Reset()
        {
        }

        public void Accept(GameInput e)
        {
            action?.Invoke();
        }

        public void Move(InputDirection dir, GameInput e)
        {
            // MoveCursor reports whether the cursor moved, and the sound plays only then.
            if (!ScrollableWindow.MoveCursor(ref scroll, options, VisibleRows, dir))
                return;

            Menu.PlayMoveSound();
        }

        /// <summary>
        /// Returns the row's left x and its y.
        /// </summary>
        protected virtual Point RenderTextOption(SpriteBatch batch, string text, string value,
            int optionLeft, int optionRight, int optY)
        {
            // The value is right-aligned: with optionRight at 400 and a value 37.5 pixels wide,
            // valueX is Floor(362.5) = 362.
            var valueX = Calc.Floor(optionRight - MainFont.Measure(value).Width);

            MainFont.Draw(text,
                new Vector2(optionLeft, optY - 1),
                Core.Colors.TextColor, Core.Colors.TextStroke);

            MainFont.Draw(value,
                new Vector2(valueX, optY - 1),
                Core.Colors.TextColor, Core.Colors.TextStroke);

            return new Point(optionLeft, optY);
        }

        public override void Render(SpriteBatch batch, int x, int y, Palette pal)
        {
            base.Render(batch, x, y, pal);
            batch.End();

            const int optHeight = 16;
            // Rows of 16 pixels are centered vertically, and VisibleRows is one less than the tile
            // height.
            var optTop = y + (Rect.Height * Core.TileSize - VisibleRows * optHeight) / 2;
            var optLeft = x + 32;
            var optRight = x + Rect.Width * Core.TileSize - 32;

            // Starts one row up because each call below advances optY before using it.
            var optY = optTop - optHeight;

            for (var i = 0; i < VisibleRows; i++)
            {
                if (options == null || scroll.View + i >= options.Count)
                    break;

                // The index passed to GetValue is absolute, not relative to the scroll view.
                var value = GetValue == null ? "" : GetValue(scroll.View + i, options[scroll.View + i]);
                RenderTextOption(batch, options[scroll.View + i], value, optLeft, optRight, optY += optHeight);
            }

            var cursorX = optLeft;
            var cursorY = optTop + scroll.Relative * optHeight;

            Menu.DrawCursor(batch, new Vector2(cursorX - 2, cursorY), true, false);

            ScrollableWindow.DrawScrollIndicators(batch, scroll, this, x, y, options, VisibleRows);

            var windowX = x - Rect.Left * Core.TileSize;
            var windowY = y - Rect.Top * Core.TileSize;

            Window.DrawHelpText(HelpText, windowX, windowY);

            batch.BeginPalette();
        }

        /// <summary>
        /// There is no action when the selection is outside the actions list, for example when
        /// there are more labels than actions.
        /// </summary>
        protected virtual Action? action => scroll.Selected < 0 || scroll.Selected >= actions.Count ? default : actions[scroll.Selected];

        /// <summary>
        /// One tile of the height is left out of the row count.
        /// </summary>
        public int VisibleRows => Rect.Height - 1;
    }
}
