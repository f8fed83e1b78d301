// Stand-in for the Franca engine's wait-until tween (written from its callers).
using System;

namespace Franca.Tweening
{
    /// <summary>
    /// Asks its condition on every update, with the time waited so far, and finishes once it
    /// answers true.
    /// </summary>
    public class TweenWaitUntil : BaseTween<TweenWaitUntil>
    {
        private readonly Func<TimeSpan, bool> condition;
        private TimeSpan elapsed;

        internal TweenWaitUntil(Func<TimeSpan, bool> condition, TweenManager manager)
            : base(manager)
        {
            this.condition = condition;
        }

        protected override void Reset()
        {
            this.elapsed = TimeSpan.Zero;
        }

        protected override TimeSpan Step(TimeSpan delta, out bool done)
        {
            this.elapsed += delta;
            done = this.condition(this.elapsed);
            return TimeSpan.Zero;
        }
    }
}
