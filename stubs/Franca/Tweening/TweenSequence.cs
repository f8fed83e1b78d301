// Stand-in for the Franca engine's TweenSequence (written from its callers).
using System;
using System.Collections.Generic;

namespace Franca.Tweening
{
    /// <summary>
    /// Runs its steps one after another; time left over when a step finishes goes to the next.
    /// </summary>
    public class TweenSequence : BaseTween<TweenSequence>
    {
        private readonly List<BaseTween> steps = new List<BaseTween>();
        private int index;

        public TweenSequence(TweenManager manager)
            : base(manager)
        {
        }

        public TweenSequence Add(IBaseTween tween)
        {
            this.steps.Add((BaseTween)tween);
            return this;
        }

        protected override void Reset()
        {
            this.index = 0;
            if (this.steps.Count > 0)
                this.steps[0].Begin();
        }

        protected override TimeSpan Step(TimeSpan delta, out bool done)
        {
            while (this.index < this.steps.Count)
            {
                var step = this.steps[this.index];
                delta = step.Advance(delta);
                if (step.State == TweenState.Running)
                {
                    done = false;
                    return TimeSpan.Zero;
                }
                this.index++;
                if (this.index < this.steps.Count)
                    this.steps[this.index].Begin();
            }
            done = true;
            return delta;
        }
    }
}
