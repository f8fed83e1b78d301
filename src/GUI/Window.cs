/*
 * Base class for menu windows. It keeps a list of WindowRect children laid out in tiles relative
 * to its pixel position, and Render draws them all in one palette batch. Input and update hooks
 * are empty virtuals for subclasses to override. TryClose returns CanClose, which is true by
 * default. Static help-text drawing reuses one lazily created ScreenString.
 */
using System;
using System.Collections.Generic;
using Franca;
using Franca.Gui;
using RalsaFen.Sprites;

namespace RalsaFen.GUI
{
    public class Window
    {
        public Window()
        {
            CanClose = true;
        }

        public virtual void Reset()
        {
        }

        public void AddChild(int x, int y, int width, int height)
        {
            this.AddChild(new Rectangle(x, y, width, height));
        }

        public void AddChild(Rectangle rect)
        {
            this.AddChild(new WindowRect(rect));
        }

        public void AddChild(WindowRect child)
        {
            this.ChildAreas.Add(child);
        }

        public void Render(SpriteBatch batch, Palette pal)
        {
            this.Render(batch, pal, this.X, this.Y);
        }

        public virtual void Render(SpriteBatch batch, Palette pal, int x, int y)
        {
            if (ChildAreas == null)
                return;

            batch.BeginPalette();

            foreach (WindowRect child in this.ChildAreas)
            {
                // Child rectangles are in tiles; they are scaled by Core.TileSize and offset by
                // the window's pixel origin.
                child.Render(batch, x + child.Rect.Left * Core.TileSize, y + child.Rect.Top * Core.TileSize, pal);
            }

            batch.End();
        }

        public virtual void Update()
        {
        }

        public virtual void Move(InputDirection dir, GameInput e)
        {
        }

        public virtual void Accept(GameInput e)
        {
        }

        public virtual void Special(GameInput e)
        {
        }

        public virtual void OpenUrl(InputDevice device, GameInput e)
        {
        }

        public virtual bool TryClose(GameInput e)
        {
            return this.CanClose;
        }

        public virtual bool CanClose { get; set; }

        /// <summary>
        /// Returns the children's bounding box in tiles. Because it starts from zero, the box
        /// always includes the origin; e.g. one child at (2,3) sized 4x5 gives (0,0)-(6,8).
        /// </summary>
        public Rectangle CalculateWindowRect()
        {
            if (this.ChildAreas == null)
                return Rectangle.Empty;

            int minLeft = 0;
            int minTop = 0;
            int maxRight = 0;
            int maxBottom = 0;

            foreach (WindowRect child in this.ChildAreas)
            {
                minLeft = Math.Min(minLeft, child.Rect.Left);
                minTop = Math.Min(minTop, child.Rect.Top);
                maxRight = Math.Max(maxRight, child.Rect.Right);
                maxBottom = Math.Max(maxBottom, child.Rect.Bottom);
            }

            return Rectangle.FromLTRB(minLeft, minTop, maxRight, maxBottom);
        }

        public int X
        {
            get => this.position.X;
            set => this.position = new(value, this.position.Y);
        }

        public int Y
        {
            get => this.position.Y;
            set => this.position = new(this.position.X, value);
        }

        public Point Position
        {
            get => this.position;
            set => this.position = value;
        }

        public List<WindowRect> ChildAreas = new();
        private Point position;

        private static ScreenString screenStr
        {
            get
            {
                _screenStr = _screenStr ?? Core.MakeDefaultScreenString(true);
                _screenStr.Font = Core.MainFont;
                return _screenStr;
            }
        }
        private static ScreenString _screenStr;

        public static void DrawHelpText(string text, int x, int y)
        {
            // Bind macros such as [[ACCEPT]] are replaced before drawing.
            string render = StringMacros.ProcessBinds(text);
            ScreenString str = screenStr;
            str.Font = Core.MainFont;
            str.Value = render;
            str.Wrapped = false;
            str.WordWrap();
            // The text is not wrapped, starts at x and is drawn 16 px above the given y, in the
            // text colour with a stroke.
            str.Draw(new Vector2(x, y - 16), Core.Colors.TextColor, true, Core.Colors.TextStroke, null, null, null, 0, -1);
        }

        /// <summary>
        /// The main font's linespace minus 4.
        /// </summary>
        public static int HelpTextSize => Core.MainFontLinespace - 4;
    }
}
