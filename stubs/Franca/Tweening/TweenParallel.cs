// Stand-in for the Franca engine's parallel tween group (written from its callers).
using System;
using System.Collections.Generic;

namespace Franca.Tweening
{
    /// <summary>
    /// Runs its tweens side by side and finishes when the last of them does.
    /// </summary>
    public class TweenParallel : BaseTween<TweenParallel>
    {
        private readonly List<BaseTween> tweens = new List<BaseTween>();

        internal TweenParallel(IBaseTween[] tweens)
            : base(null)
        {
            foreach (var tween in tweens)
                this.tweens.Add((BaseTween)tween);
        }

        protected override void Reset()
        {
            foreach (var tween in this.tweens)
                tween.Begin();
        }

        protected override TimeSpan Step(TimeSpan delta, out bool done)
        {
            TimeSpan left = delta;
            done = true;
            foreach (var tween in this.tweens)
            {
                if (tween.State != TweenState.Running)
                    continue;
                TimeSpan unused = tween.Advance(delta);
                if (tween.State == TweenState.Running)
                    done = false;
                else if (unused < left)
                    left = unused;
            }
            return done ? left : TimeSpan.Zero;
        }
    }
}
