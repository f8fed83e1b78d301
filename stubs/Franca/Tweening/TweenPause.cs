// Stand-in for the Franca engine's TweenPause (written from its callers).
using System;

namespace Franca.Tweening
{
    /// <summary>
    /// Does nothing for a fixed time.
    /// </summary>
    public class TweenPause : BaseTween<TweenPause>
    {
        private readonly TimeSpan duration;
        private TimeSpan elapsed;

        internal TweenPause(TimeSpan duration, TweenManager manager)
            : base(manager)
        {
            this.duration = duration;
        }

        protected override void Reset()
        {
            this.elapsed = TimeSpan.Zero;
        }

        protected override TimeSpan Step(TimeSpan delta, out bool done)
        {
            this.elapsed += delta;
            done = this.elapsed >= this.duration;
            return done ? this.elapsed - this.duration : TimeSpan.Zero;
        }
    }
}
