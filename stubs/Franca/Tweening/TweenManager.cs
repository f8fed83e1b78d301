// Stand-in for the Franca engine's TweenManager (written from its callers).
using System;
using System.Collections.Generic;

namespace Franca.Tweening
{
    /// <summary>
    /// Holds the started tweens and moves them on by the clock it is given.
    /// </summary>
    public class TweenManager
    {
        private readonly List<BaseTween> tweens = new List<BaseTween>();

        internal void Add(BaseTween tween)
        {
            if (!this.tweens.Contains(tween))
                this.tweens.Add(tween);
        }

        /// <summary>
        /// Moves each running tween on by the time since its last update; a tween's first update
        /// is its start. Tweens started by callbacks during this call wait for the next one.
        /// </summary>
        public void Update(TimeSpan time)
        {
            foreach (var tween in this.tweens.ToArray())
            {
                if (tween.State != TweenState.Running)
                    continue;
                TimeSpan delta = tween.LastTime.HasValue ? time - tween.LastTime.Value : TimeSpan.Zero;
                tween.LastTime = time;
                tween.Advance(delta);
            }
            this.tweens.RemoveAll(t => t.State != TweenState.Running);
        }

        /// <summary>
        /// Drops every tween; they are no longer updated.
        /// </summary>
        public void Clear()
        {
            this.tweens.Clear();
        }
    }
}
