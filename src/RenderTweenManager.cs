using System.Collections.Generic;
using Franca.Tweening;

namespace RalsaFen
{
    /// <summary>
    /// A tween manager that queues tweens and starts them 
    /// when <see cref="DequeueTweens"/> is called. 
    /// </summary>
    public class RenderTweenManager : TweenManager
    {
        /// <summary>
        /// The current queued tweens.
        /// </summary>
        private Queue<IBaseTween> queuedTweens;

        /// <summary>
        /// Initializes a new instance of the <see cref="RenderTweenManager"/> class.
        /// </summary>
        public RenderTweenManager()
        {
            queuedTweens = new Queue<IBaseTween>();
        }

        /// <summary>
        /// Starts all queued tweens.
        /// </summary>
        public void DequeueTweens()
        {
            // Tweens are started in the order they were queued. A tween queued while this loop
            // runs is also started before it returns, because the count is re-checked each pass.
            while (queuedTweens.Count > 0)
                queuedTweens.Dequeue().Start();
        }

        /// <summary>
        /// Queues the tween.
        /// </summary>
        /// <param name="tween">Tween.</param>
        public void Queue(IBaseTween tween)
        {
            // Nothing starts here; the tween waits until the next DequeueTweens call.
            queuedTweens.Enqueue(tween);
        }
    }
}
