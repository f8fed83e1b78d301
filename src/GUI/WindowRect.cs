/*
 * A tile-unit rectangle that draws as a grid of window tiles. Render passes its own Rect and
 * Opaque flag to RenderWindow, which expects a palette batch already begun. RenderRootWindow sizes
 * a window around a pixel rectangle, opens and closes that batch itself, and puts help text above
 * the window.
 */
using Franca;
using Franca.Localization;
using RalsaFen.Sprites;

namespace RalsaFen.GUI
{
    public class WindowRect
    {
        public WindowRect(int x, int y, int width, int height) : this(new Rectangle(x, y, width, height))
        {
        }

        public WindowRect(Rectangle rect)
        {
            this.Rect = rect;
            this.Opaque = true;
        }

        public virtual void Reset()
        {
        }

        public virtual void Render(SpriteBatch batch, int x, int y, Palette pal)
        {
            RenderWindow(batch, x, y, pal, this.Opaque, this.Rect);
        }

        [Localizable(false, "Directions shown above generic root menu")]
        public static string RootWindowHelp = "[[ACCEPT]]Accept [[CANCEL]]Back";

        [Localizable(false, "Directions shown above generic root menu that can\'t be closed")]
        public static string RootNoCloseHelp = "[[ACCEPT]]Accept";

        public static void RenderWindow(SpriteBatch batch, int x, int y, Palette pal, bool opaque, Rectangle rect)
        {
            // One tint is used for every tile.
            Color color = pal.ToColor(1);
            WindowGfx.IGfxType typ = opaque ? WindowGfx.Opaque : WindowGfx.Trans;

            for (int i = 0; i < rect.Height; i++)
            {
                bool isTop = (i == 0);
                bool isBottom = (i == rect.Height - 1);
                
                for (int j = 0; j < rect.Width; j++)
                {
                    bool isLeft = (j == 0);
                    bool isRight = (j == rect.Width - 1);

                    int renX = (j * Core.TileSize) + x;
                    int renY = (i * Core.TileSize) + y;
                    Vector2 ren = new(renX, renY);

                    // Corners are tested before edges. A 1x1 rect therefore draws only TopLeft,
                    // and a 3x3 rect draws four corners, four edges and one Blank centre tile.
                    if (isTop && isLeft)
                    {
                        typ.TopLeft.Draw(batch, ren, color, 0);
                    }
                    else if (isTop && isRight)
                    {
                        typ.TopRight.Draw(batch, ren, color, 0);
                    }
                    else if (isBottom && isRight)
                    {
                        typ.BottomRight.Draw(batch, ren, color, 0);
                    }
                    else if (isBottom && isLeft)
                    {
                        typ.BottomLeft.Draw(batch, ren, color, 0);
                    }
                    else if (isTop)
                    {
                        typ.Top.Draw(batch, ren, color, 0);
                    }
                    else if (isRight)
                    {
                        typ.Right.Draw(batch, ren, color, 0);
                    }
                    else if (isBottom)
                    {
                        typ.Bottom.Draw(batch, ren, color, 0);
                    }
                    else if (isLeft)
                    {
                        typ.Left.Draw(batch, ren, color, 0);
                    }
                    else
                    {
                        typ.Blank.Draw(batch, ren, color, 0);
                    }
                }
            }
        }

        public static void RenderRootWindow(SpriteBatch batch, Rectangle rect, Palette pal, bool canClose)
        {
            // The pixel size is converted to tiles, rounding up, with 3 extra columns and 1 extra
            // row; with a tile size of 8, width 50 becomes 7+3 = 10 tiles (80 px).
            int realW = Calc.Ceiling((double)rect.Width / Core.TileSize) + 3;
            int realH = Calc.Ceiling((double)rect.Height / Core.TileSize) + 1;
            int drawW = (realW * Core.TileSize);
            int drawH = (realH * Core.TileSize);
            // Centred on the rectangle's centre; the half-size uses integer division.
            int drawX = Calc.Floor(rect.Center.X - (drawW / 2));
            int drawY = Calc.Floor(rect.Center.Y - (drawH / 2));

            Rectangle area = new(0, 0, realW, realH);

            batch.BeginPalette();
            RenderWindow(batch, drawX, drawY, pal, true, area);
            batch.End();

            // Passes the window's top-left, which DrawHelpText moves 16 px up; the text without
            // Back is used when the window can't be closed.
            Window.DrawHelpText(canClose ? RootWindowHelp : RootNoCloseHelp, drawX, drawY);
        }

        public Rectangle Rect;
        public bool Opaque;
    }
}
