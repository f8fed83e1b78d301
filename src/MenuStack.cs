/*
 * Keeps a stack of open menus, where only the top one receives input, is updated and is drawn.
 * Each input method forwards to the top menu and records the event in LastInput; with an empty
 * stack it stores a default GameInput instead. Update keeps the last event only while it still
 * reports input, which lets InMenu stay true after the final menu closes. Render either hands off
 * to the top menu's ChildWindow or draws the options itself. When drawing them itself, it can add
 * a background callback sized to the options and a cursor beside the selected one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Franca;

namespace RalsaFen
{
    public class MenuStack
    {
        private Stack<Menu> menus;
        /// <summary>
        /// Created on the first cursor draw and reused on every frame after that.
        /// </summary>
        private Franca.Gui.Formatting formatting;

        public MenuStack()
        {
            menus = new Stack<Menu>();
        }

        public virtual void Reset()
        {
            menus.Clear();
        }

        public void Move(InputDirection dir, GameInput e)
        {
            if (menus.Count <= 0)
            {
                LastInput = new GameInput();
                return;
            }
            menus.Peek().Move(dir, e);
            LastInput = e;
        }

        public void Open(Menu menu)
        {
            menus.Push(menu);
        }

        /// <summary>
        /// Pops the top menu only when it agrees to close, and plays the cancel sound when it does.
        /// A menu that refuses stays open, but the input is still recorded.
        /// </summary>
        public void Cancel(GameInput e)
        {
            if (menus.Count <= 0)
            {
                LastInput = new GameInput();
                return;
            }
            var top = Current;
            if (top != null)
            {
                if (top.TryClose(e))
                {
                    Menu.PlayCancelSound();
                    menus.Pop();
                }
            }
            LastInput = e;
        }

        public void Accept(GameInput e)
        {
            if (menus.Count <= 0)
            {
                LastInput = new GameInput();
                return;
            }
            menus.Peek().Accept(e);
            LastInput = e;
        }

        public void Special(GameInput e)
        {
            if (menus.Count <= 0)
            {
                LastInput = new GameInput();
                return;
            }
            menus.Peek().Special(e);
            LastInput = e;
        }

        public void OpenUrl(Franca.InputDevice device, GameInput e)
        {
            if (menus.Count <= 0)
            {
                LastInput = new GameInput();
                return;
            }
            menus.Peek().OpenUrl(device, e);
            LastInput = e;
        }

        /// <summary>
        /// With no menu open, LastInput is cleared once it no longer reports input, which ends the
        /// window that InMenu reads. Menus without a child window need no per-frame update.
        /// </summary>
        public void Update()
        {
            if (menus.Count <= 0)
            {
                var input = LastInput;
                if (!input.HasInput())
                {
                    LastInput = new GameInput();
                }
                return;
            }
            var t = menus.Peek();
            if (t.ChildWindow != null)
            {
                t.ChildWindow.Update();
            }
        }

        public void Render(Franca.SpriteBatch batch, Sprites.Palette windowPalette)
        {
            if (menus.Count <= 0)
            {
                return;
            }
            Menu top = menus.Peek();
            if (top.ChildWindow != null)
            {
                top.ChildWindow.Render(batch, windowPalette);
                return;
            }
            var font = Core.MainFont;
            int index = 0;
            // The OnRender callback receives a rectangle that bounds every option's text,
            // selectable or not.
            if (top.OnRender != null)
            {
                double? left = null, top_ = null, right = null, bottom = null;
                for (int i = 0; i < top.Options.Count; i++)
                {
                    var opt = top.Options[i];
                    var size = MainFont.Measure(opt.Text);
                    int oy = opt.Location.Y;
                    top_ = top_ == null ? oy : Math.Min(top_.Value, oy);
                    bottom = bottom == null ? oy + size.Height : Math.Max(bottom.Value, oy + size.Height);
                    // The horizontal extent depends on alignment: Left spans X to X+width, Right
                    // spans X-width to X, and Center spans X-width/2 to X+width/2. For example, a
                    // centered option at X 100 with width 31 spans 84.5 to 115.5.
                    switch (opt.Align)
                    {
                        case Franca.HAlign.Left:
                            double lx = opt.Location.X;
                            left = left == null ? lx : Math.Min(left.Value, lx);
                            lx = opt.Location.X + size.Width;
                            right = right == null ? lx : Math.Max(right.Value, lx);
                            break;
                        case Franca.HAlign.Right:
                            lx = opt.Location.X - size.Width;
                            left = left == null ? lx : Math.Min(left.Value, lx);
                            lx = opt.Location.X;
                            right = right == null ? lx : Math.Max(right.Value, lx);
                            break;
                        case Franca.HAlign.Center:
                            lx = opt.Location.X - size.Width / 2.0;
                            left = left == null ? lx : Math.Min(left.Value, lx);
                            lx = opt.Location.X + size.Width / 2.0;
                            right = right == null ? lx : Math.Max(right.Value, lx);
                            break;
                    }
                }
                // Left and top round down while right and bottom round up, so the rectangle covers
                // fractional edges; the example above becomes 84 to 116. With no options every
                // edge stays null and becomes 0.
                int li = Calc.Floor(left.GetValueOrDefault());
                int ti = Calc.Floor(top_.GetValueOrDefault());
                int ri = Calc.Ceiling(right.GetValueOrDefault());
                int bi = Calc.Ceiling(bottom.GetValueOrDefault());
                // The final argument passes whether the menu can currently be closed.
                top.OnRender(batch, Franca.Rectangle.FromLTRB(li, ti, ri, bi), windowPalette, top.CanClose);
            }
            for (int i = 0; i < top.Options.Count; i++)
            {
                var opt = top.Options[i];
                MainFont.DrawAligned(opt.Text, opt.Location.X, opt.Location.Y, opt.TextColor ?? Core.Colors.TextColor, opt.Align, Franca.VAlign.Top, opt.StrokeColor ?? Core.Colors.TextStroke);
                if (opt.Selectable && top.SelectableCount > 0)
                {
                    // Selected is reduced with Calc.Mod against SelectableCount and compared with
                    // a count of selectable options only, matching the numbering Menu uses.
                    if (index == Calc.Mod(top.Selected, top.SelectableCount))
                    {
                        formatting = formatting ?? new Franca.Gui.Formatting(false);
                        formatting.SetParams(1.0, false, false, false, true, null);
                        var size = font.Measure(opt.Text, formatting);
                        var cursor = Assets.Get<Franca.Texture>(AssetType.Cursor);
                        Franca.Point pos = opt.Location;
                        // Converts the anchor point to the text's left edge; left-aligned options
                        // already start at Location.X.
                        switch (opt.Align)
                        {
                            case Franca.HAlign.Center:
                                pos = new Franca.Point(Calc.Floor(pos.X - size.Width / 2.0), pos.Y);
                                break;
                            case Franca.HAlign.Right:
                                pos = new Franca.Point(Calc.Floor(pos.X - size.Width), pos.Y);
                                break;
                        }
                        // The cursor sits 2 pixels left of the text, is centred on the text height
                        // and is nudged up 1 pixel. DrawCursor begins and ends its own batch pass
                        // here.
                        Menu.DrawCursor(batch, new Vector2(pos.X - 2, pos.Y + size.Height / 2.0 - cursor.Height / 2 - 1), true);
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// Has the same effect as the virtual Reset, but cannot be overridden.
        /// </summary>
        public void Clear()
        {
            menus.Clear();
        }

        public Menu Current
        {
            get
            {
                if (menus.Count <= 0)
                {
                    return null;
                }
                return menus.Peek();
            }
        }

        /// <summary>
        /// Written by every input method and by Update; read by InMenu.
        /// </summary>
        public GameInput LastInput { get; set; }
    }

    public static class MenuStackExtensions
    {
        /// <summary>
        /// A null stack is never in a menu. Otherwise this is true while a menu is open, and also
        /// while LastInput still reports input or a held input after the stack has emptied.
        /// </summary>
        public static bool InMenu(this MenuStack menu)
        {
            if (menu == null)
            {
                return false;
            }
            if (menu.Current != null)
            {
                return true;
            }
            else
            {
                var input = menu.LastInput;
                if (input.HasInput())
                {
                    return true;
                }
                else
                {
                    return input.IsHeld();
                }
            }
        }
    }
}
