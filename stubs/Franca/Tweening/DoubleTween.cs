// Stand-in for the Franca engine's double tween (written from its callers).
using System;

namespace Franca.Tweening
{
    /// <summary>
    /// Moves a value in a straight line from From to To over Duration, reporting it on each tick;
    /// the last tick reports To exactly.
    /// </summary>
    public class DoubleTween : BaseTween<DoubleTween>
    {
        private double from;
        private double to;
        private TimeSpan duration;
        private TimeSpan elapsed;
        private Action<double> tick;

        internal DoubleTween(TweenManager manager)
            : base(manager)
        {
        }

        public DoubleTween From(double value)
        {
            this.from = value;
            return this;
        }

        public DoubleTween To(double value)
        {
            this.to = value;
            return this;
        }

        public DoubleTween Duration(double seconds)
        {
            return this.Duration(TimeSpan.FromSeconds(seconds));
        }

        public DoubleTween Duration(TimeSpan duration)
        {
            this.duration = duration;
            return this;
        }

        public DoubleTween OnTick(Action<double> action)
        {
            this.tick += action;
            return this;
        }

        protected override void Reset()
        {
            this.elapsed = TimeSpan.Zero;
        }

        protected override TimeSpan Step(TimeSpan delta, out bool done)
        {
            this.elapsed += delta;
            done = this.elapsed >= this.duration;
            double alpha = done ? 1.0 : this.elapsed.Ticks / (double)this.duration.Ticks;
            this.tick?.Invoke(this.from + (this.to - this.from) * alpha);
            return done ? this.elapsed - this.duration : TimeSpan.Zero;
        }
    }
}
