/*
 * Keeps the game view's scroll position in pixels and moves it in three ways: an immediate or
 * timed jump through Set and CenterOn, a following pan that Update runs each frame, and a lock
 * that stops following. Set and Update share the lerp fields, so after a timed Set the next
 * Updates play out the move before following resumes. When Clamp is on, every write is clamped to
 * the map. Scroll is refreshed in the same write as x and y, so the integer and exact positions
 * stay in step.
 */
using System;
using Franca;
using RalsaFen.Maps;

namespace RalsaFen
{
    public class Camera
    {
        /// <summary>
        /// Position rounded down to whole pixels, recomputed on every write to x and y.
        /// </summary>
        public Point Scroll { get; private set; }
        public Vector2 Position => new Vector2(x, y);
        /// <summary>
        /// Position in tiles rather than pixels; with a tile size of 16, a camera at 48 pixels
        /// gives 3.
        /// </summary>
        public Vector2 TilePos => new Vector2(x, y) / Core.TileSize;

        /// <summary>
        /// The screen-space rectangle the followed entity is kept inside. Each following Update
        /// overwrites it with a blend of DefaultBounds and FlyBounds, so a value set from outside
        /// lasts only until the next follow frame.
        /// </summary>
        public RectangleF Bounds { get; set; }

        public GameRenderer Renderer { get; set; }

        public readonly Rectangle DefaultBounds = Rectangle.FromLTRB(
            Calc.Floor(217.6d),
            Calc.Floor(64),
            Calc.Ceiling(299.2d),
            Calc.Ceiling(176));

        public readonly Rectangle FlyBounds = Rectangle.FromLTRB(
            Calc.Floor(217.6d),
            Calc.Floor(132),
            Calc.Ceiling(299.2d),
            Calc.Ceiling(156));

        /// <summary>
        /// Fraction of the remaining distance closed by each pan step: 0.0625 / 4 = 1/64.
        /// </summary>
        public const double PanScalar = 0.0625 / 4;
        /// <summary>
        /// Length of one pan step, so a frame of 1/60 second runs 4 steps.
        /// </summary>
        public const double TickSeconds = 1d / 240;

        public const double DefaultToFlyBoundsSeconds = 1d;           // camera takes 1 seconds to switch to flying bounds
        public const double DefaultToFlyBoundsScalar = 150d / 225d;

        public bool Clamp { get; set; }

        private double x, y;
        
        /// <summary>
        /// Pan steps still owed, carried between frames so fractional steps are not lost.
        /// </summary>
        private double ticks;
        private bool locked;
        private TimeSpan lerpStart;
        private TimeSpan lerpTime;
        private Vector2 lerpFrom;
        /// <summary>
        /// Target of a timed move. While it is non-null the move takes priority over both following
        /// and the lock.
        /// </summary>
        private Vector2? lerpTo;

        /// <summary>
        /// 0 selects DefaultBounds and 1 selects FlyBounds. It rises toward 1 while the target
        /// flies and falls back toward 0 otherwise.
        /// </summary>
        private double flyBoundsFactor;
        /// <summary>
        /// False until the first following Update, which snaps to the target instead of panning.
        /// </summary>
        private bool placed;

        public Camera(GameRenderer renderer)
        {
            this.Renderer = renderer;
            Bounds = DefaultBounds;
            Shake = new Shake(new RNG());
            Clamp = true;
        }

        public void Lock()
        {
            locked = true;
        }

        public void Unlock()
        {
            Unlock(TimeSpan.Zero);
        }

        /// <summary>
        /// Following restarts from the current position, and its result is blended in from here
        /// over lerpTime. Clearing lerpTo drops any timed move still playing.
        /// </summary>
        public void Unlock(TimeSpan lerpTime)
        {
            lerpStart = Time.Real;
            this.lerpTime = lerpTime;
            locked = false;
            lerpFrom = Position;
            lerpTo = null;
        }

        public void Set(double x, double y)
        {
            Set(x, y, TimeSpan.Zero);
        }

        /// <summary>
        /// With a positive lerpTime the exact position still jumps here, but the next Update
        /// replaces it with a point interpolated from lerpFrom, so the move looks gradual. lerpTo
        /// keeps the unclamped target, and SetPosition clamps each step. When Clamp is on, Renderer
        /// and its Map must be set.
        /// </summary>
        public void Set(double x, double y, TimeSpan lerpTime)
        {
            if (lerpTime > TimeSpan.Zero)
            {
                lerpStart = Time.Real;
                this.lerpTime = lerpTime;
                this.lerpFrom = Position;
                this.lerpTo = new Vector2(x, y);
            }

            if (Clamp)
            {
                // Largest scroll that keeps the view inside the map. A map smaller than the screen
                // gives 0, which pins the camera to the origin on that axis.
                int maxWidth = Math.Max(0, Renderer.Map.Width * Core.TileSize - Core.ScreenWidth);
                int maxHeight = Math.Max(0, Renderer.Map.Height * Core.TileSize - Core.ScreenHeight);
                x = Calc.Clamp(x, 0, maxWidth);
                y = Calc.Clamp(y, 0, maxHeight);
            }

            this.x = x;
            this.y = y;

            Scroll = new Point(Calc.Floor(x), Calc.Floor(y));
        }

        public void CenterOn(double x, double y)
        {
            CenterOn(x, y, TimeSpan.Zero);
        }

        public void CenterOn(Vector2 pos)
        {
            CenterOn(pos, TimeSpan.Zero);
        }

        /// <summary>
        /// Subtracts half the screen size so the given point lands in the middle of the view.
        /// </summary>
        public void CenterOn(double x, double y, TimeSpan lerpTime)
        {
            Set(x - Core.ScreenWidth / 2, y - Core.ScreenHeight / 2, lerpTime);
        }

        public void CenterOn(Vector2 pos, TimeSpan lerpTime)
        {
            Set(pos.X - Core.ScreenWidth / 2, pos.Y - Core.ScreenHeight / 2, lerpTime);
        }

        /// <summary>
        /// Runs once a frame. A timed move set by Set or CenterOn plays out first; a locked camera
        /// stays put; otherwise the camera pans in steps of TickSeconds, each closing PanScalar of
        /// the distance needed to bring the followed entity back inside Bounds (screen pixels).
        /// Bounds shift toward FlyBounds over DefaultToFlyBoundsSeconds while the entity flies.
        /// After Unlock with a time, the follow position is blended in from where the camera was.
        /// </summary>
        public void Update(Entities.Entity target)
        {
            // Fraction of the timed move done so far: with lerpTime 0.5 s and 0.25 s elapsed it is
            // 0.5. With no lerp time it is 1, which means no blending.
            double lerpAlpha = lerpTime > TimeSpan.Zero ? Calc.Clamp((Time.Real - lerpStart).TotalSeconds / lerpTime.TotalSeconds, 0, 1) : 1;
            // A timed move overrides following and the lock, and it returns before
            // flyBoundsFactor, ticks or placed change.
            if (lerpTo != null)
            {
                Vector2 to = lerpTo.Value;
                SetPosition(lerpFrom.X + (to.X - lerpFrom.X) * lerpAlpha, lerpFrom.Y + (to.Y - lerpFrom.Y) * lerpAlpha);
                if (lerpAlpha >= 1)
                    lerpTo = null;
                return;
            }
            // A lock or a missing target stops only following; a timed move above still plays.
            if (locked || target == null)
                return;

            double elapsed = Time.GameElapsed.TotalSeconds;
            bool flying = target.Flying;
            // Advances by elapsed game time divided by one second, so at 60 frames per second the
            // change takes about 60 frames. As it does, Bounds.Top moves from 64 at factor 0 to 98
            // at 0.5 and 132 at 1.
            flyBoundsFactor = Calc.Clamp(flyBoundsFactor + (flying ? elapsed : -elapsed) / DefaultToFlyBoundsSeconds, 0, 1);
            Bounds = RectangleF.FromLTRB(
                DefaultBounds.Left + (FlyBounds.Left - DefaultBounds.Left) * flyBoundsFactor,
                DefaultBounds.Top + (FlyBounds.Top - DefaultBounds.Top) * flyBoundsFactor,
                DefaultBounds.Right + (FlyBounds.Right - DefaultBounds.Right) * flyBoundsFactor,
                DefaultBounds.Bottom + (FlyBounds.Bottom - DefaultBounds.Bottom) * flyBoundsFactor);

            // Target position converted from tiles to pixels.
            double px = target.X * Core.TileSize, py = target.Y * Core.TileSize;
            double cx = x, cy = y;
            // The first update places the camera at once; after that it pans.
            ticks = placed ? ticks + elapsed / TickSeconds : 1;
            // Each step recomputes the target's screen position from the moved camera, so the gap
            // shrinks by 1/64 of what remains per step: a 64-pixel gap becomes 63 after one step.
            for (; ticks >= 1; ticks--)
            {
                double sx = px - cx, sy = py - cy;
                // Distance past the nearest edge of Bounds, or zero while inside. If Right is 300,
                // a target at screen x 310 gives dx = 10.
                double dx = sx < Bounds.Left ? sx - Bounds.Left : sx > Bounds.Right ? sx - Bounds.Right : 0;
                double dy = sy < Bounds.Top ? sy - Bounds.Top : sy > Bounds.Bottom ? sy - Bounds.Bottom : 0;
                // The single step before placement uses 1, which puts the target straight onto the
                // edge of Bounds.
                double scalar = placed ? PanScalar : 1;
                cx += dx * scalar;
                cy += dy * scalar;
            }
            placed = true;
            // After Unlock with a time, the follow result is pulled back toward lerpFrom; at alpha
            // 0.5 the camera sits halfway between the two.
            if (lerpAlpha < 1)
            {
                cx = lerpFrom.X + (cx - lerpFrom.X) * lerpAlpha;
                cy = lerpFrom.Y + (cy - lerpFrom.Y) * lerpAlpha;
            }
            SetPosition(cx, cy);
        }

        /// <summary>
        /// Clamps only when a renderer and map exist, then stores the exact and floored positions
        /// together.
        /// </summary>
        private void SetPosition(double x, double y)
        {
            if (Clamp && Renderer != null && Renderer.Map != null)
            {
                x = Calc.Clamp(x, 0, Math.Max(0, Renderer.Map.Width * Core.TileSize - Core.ScreenWidth));
                y = Calc.Clamp(y, 0, Math.Max(0, Renderer.Map.Height * Core.TileSize - Core.ScreenHeight));
            }
            this.x = x;
            this.y = y;
            Scroll = new Point(Calc.Floor(x), Calc.Floor(y));
        }

        public bool IsOnScreen(Vector2 position, double marginX, double marginY)
        {
            // The visible area widened by the margin on every side: with a margin of 16, a point
            // 10 pixels left of the screen still counts.
            RectangleF r = new RectangleF(x - marginX, y - marginY, Core.ScreenWidth + marginX * 2, Core.ScreenHeight + marginY * 2);
            return r.Contains(position);
        }

        /// <summary>
        /// Keeps Y unchanged and moves X to just beyond the right or left screen edge by marginX.
        /// </summary>
        public Vector2 PositionOffSide(Vector2 position, bool right, double marginX)
        {
            double newX = position.X,
                   newY = position.Y;

            RectangleF r = new RectangleF(x, y, Core.ScreenWidth, Core.ScreenHeight);

            if (right) newX = r.Right + marginX;
            else newX = r.Left - marginX;

            return new Vector2(newX, newY);
        }

        public Shake Shake { get; private set; }
    }
}
