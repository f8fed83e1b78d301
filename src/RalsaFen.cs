/*
 * Generates the grid points on a straight line between two points with an integer Bresenham
 * stepper, exposed as a foreach-able Ray whose struct enumerator advances one column (or row, on
 * steep lines) per MoveNext. It also holds a few small helpers. One names the bounds of two
 * PlayerState ranges and recognises the two super states. One is a delay object that turns elapsed
 * game or real time into a 0–1 progress value when polled. The last is a StreamWriter that copies
 * every write to a second TextWriter and hands Console output back to that writer on Close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Franca;

namespace RalsaFen
{
    public static class RayCaster
    {
        /// <summary>
        /// Stores only the two end points; each foreach builds a fresh Caster, so a Ray can be
        /// enumerated any number of times.
        /// </summary>
        public struct Ray : IEnumerable<Point>
        {
            public Point From { get; private set; }
            public Point To { get; private set; }
            public Ray(Point from, Point to)
            {
                From = from;
                To = to;
            }
            /// <summary>
            /// Returning the struct type rather than the interface lets foreach use Caster directly
            /// without boxing it.
            /// </summary>
            public Caster GetEnumerator()
            {
                return new Caster(From, To);
            }
            IEnumerator<Point> IEnumerable<Point>.GetEnumerator()
            {
                return GetEnumerator();
            }
            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
            /// <summary>
            /// Yields every point from From to To inclusive, both ends included, so a zero-length
            /// ray yields exactly one point.
            /// </summary>
            public struct Caster : IEnumerator<Point>
            {
                private Point to;
                private bool done;

                /// <summary>
                /// The stepper always walks along the axis with the larger change; steep means the
                /// coordinates were swapped to make that axis x, and reversed means x counts down.
                /// </summary>
                private bool steep;
                private bool reversed;

                private int xStep;
                private int yStep;

                private int deltaX;
                private int deltaY;
                /// <summary>
                /// Accumulated distance between the ideal line and the current y, in units of
                /// deltaY per x step; y moves once twice this reaches deltaX.
                /// </summary>
                private int error;

                private int x;
                private int y;

                private Point current;
                /// <summary>
                /// True before the first MoveNext and after the last one, so Current throws in both
                /// states.
                /// </summary>
                private bool invalid;

                internal Caster(Point from, Point to) : this()
                {
                    var fromX = from.X;
                    var toX = to.X;
                    var fromY = from.Y;
                    var toY = to.Y;

                    // Swapping before the direction checks means xStep, yStep and the deltas all
                    // refer to the driving axis.
                    steep = Math.Abs(toY - fromY) > Math.Abs(toX - fromX);
                    if (steep)
                    {
                        FlipXY(ref fromX, ref fromY);
                        FlipXY(ref toX, ref toY);
                    }

                    if (fromX > toX)
                    {
                        reversed = true;
                        xStep = -1;
                    }
                    else
                    {
                        reversed = false;
                        xStep = 1;
                    }
                    
                    if (fromY < toY)
                        yStep = 1;
                    else
                        yStep = -1;

                    deltaX = Math.Abs(toX - fromX);
                    deltaY = Math.Abs(toY - fromY);

                    // The end point is stored in swapped coordinates so Step can compare it with x
                    // directly.
                    this.to = new Point(toX, toY);

                    x = fromX;
                    y = fromY;

                    done = false;
                    error = 0;

                    current = Point.Zero;
                    invalid = true;
                }

                private static void FlipXY(ref int x, ref int y)
                {
                    var temp = x;
                    x = y;
                    y = temp;
                }

                /// <summary>
                /// Once Step has produced the end point it sets done, so the following call returns
                /// false instead of yielding anything more.
                /// </summary>
                public bool MoveNext()
                {
                    if (done)
                    {
                        invalid = true;
                        return false;
                    }

                    current = Step();
                    invalid = false;

                    return true;
                }

                /// <summary>
                /// Returns the point for the current position (swapped back to real coordinates
                /// when steep), then advances. Example (0,0)→(4,2): deltaX 4, deltaY 2 gives
                /// (0,0),(1,1),(2,1),(3,2),(4,2). Calling it directly does not update Current.
                /// </summary>
                public Point Step()
                {
                    Point xy;
                    if (steep)
                        xy = new Point(y, x);
                    else
                        xy = new Point(x, y);

                    // Termination compares only x against the target; since x moves by exactly one
                    // each step it lands on to.X.
                    if (reversed)
                    {
                        if (x <= to.X)
                        {
                            done = true;
                            return xy;
                        }
                    }
                    else
                    {
                        if (x >= to.X)
                        {
                            done = true;
                            return xy;
                        }
                    }

                    // Shifting left by one doubles error, so the comparison is error ≥ deltaX/2
                    // without fractions; subtracting deltaX keeps error near zero after each y
                    // step.
                    error += deltaY;
                    if (error << 1 >= deltaX)
                    {
                        y += yStep;
                        error -= deltaX;
                    }

                    x += xStep;
                    return xy;
                }

                public Point Current
                {
                    get
                    {
                        if (invalid)
                            throw new InvalidOperationException("Enumeration has either not started or has already finished.");
                        else
                            return current;
                    }
                }
                public void Dispose() { }
                Object IEnumerator.Current
                {
                    get
                    {
                        if (invalid)
                            throw new InvalidOperationException("Enumeration has either not started or has already finished.");
                        else
                            return current;
                    }
                }
                /// <summary>
                /// The enumerator cannot rewind; enumerating the Ray again creates a new Caster
                /// instead.
                /// </summary>
                void IEnumerator.Reset()
                {
                    throw new NotSupportedException();
                }

                /// <summary>
                /// Becomes true as soon as the end point has been returned, one call before
                /// MoveNext starts returning false.
                /// </summary>
                public bool Done { get { return done; } }
            }
        }
        
        public static Ray Cast(Point from, Point to)
        {
            return new Ray(from, to);
        }
    }
    
    public static class PlayerStateExtensions
    {
        /// <summary>
        /// Bounds of the two character ranges in PlayerState; code comparing against them relies on
        /// the enum's declared order.
        /// </summary>
        public const PlayerState MinYuzuState = PlayerState.YuzuFox;
        public const PlayerState MaxYuzuState = PlayerState.YuzuSuperFox;
        public const PlayerState MinKiriState = PlayerState.KiriDefault;
        public const PlayerState MaxKiriState = PlayerState.KiriSuperFox;

        /// <summary>
        /// Only YuzuSuperFox and KiriSuperFox count as super.
        /// </summary>
        public static bool IsSuper(this PlayerState state)
        {
            return state == PlayerState.YuzuSuperFox || state == PlayerState.KiriSuperFox;
        }
    }

    /// <summary>
    /// Progress is not live: it changes only when Update is called, so Done stays false until the
    /// first Update after the duration has passed.
    /// </summary>
    public class CoDelay
    {
        public enum DelayType
        {
            Game,
            Real,
        }

        private DelayType type;
        private TimeSpan start;
        private TimeSpan duration;

        public CoDelay(TimeSpan duration, DelayType type)
        {
            this.duration = duration;
            this.type = type;
            // The start stamp comes from the clock chosen by type, so type must be set before this
            // line.
            this.start = Time;
        }

        public void Update()
        {
            // Elapsed over total ticks, clamped to 0..1; for example 0.5 s into a 2 s delay gives
            // 0.25.
            this.Progress = Calc.Clamp((double)(Time - start).Ticks / duration.Ticks, 0, 1);
        }

        /// <summary>
        /// Game selects the game clock; any other type value falls through to real time.
        /// </summary>
        private TimeSpan Time
        {
            get
            {
                switch (type)
                {
                    case DelayType.Game:
                        return RalsaFen.Time.Game;
                    default:
                        return RalsaFen.Time.Real;
                }
            }
        }

        public double Progress { get; private set; }
        public bool Done { get { return Progress >= 1; } }
    }

    /// <summary>
    /// AutoFlush pushes each write straight into the stream, so the file keeps pace with the
    /// console copy.
    /// </summary>
    public class ConsoleWriter : System.IO.StreamWriter
    {
        private System.IO.TextWriter console;

        public ConsoleWriter(System.IO.Stream stream, System.IO.TextWriter console)
            : base(stream)
        {
            this.AutoFlush = true;
            this.console = console;
        }

        /// <summary>
        /// Each overload writes to the stream first, then passes the same arguments to the wrapped
        /// writer.
        /// </summary>
        public override void Write(string value)
        {
            base.Write(value);
            console.Write(value);
        }
        public override void Write(char value)
        {
            base.Write(value);
            console.Write(value);
        }
        public override void Write(char[] buffer)
        {
            base.Write(buffer);
            console.Write(buffer);
        }
        public override void Write(char[] buffer, int index, int count)
        {
            base.Write(buffer, index, count);
            console.Write(buffer, index, count);
        }

        /// <summary>
        /// After closing the stream, Console output is pointed back at the wrapped writer.
        /// </summary>
        public override void Close()
        {
            base.Close();
            Console.SetOut(console);
        }
    }
}
