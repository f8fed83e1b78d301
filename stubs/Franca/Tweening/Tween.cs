// Stand-in for the Franca engine's Tween (written from its callers).
using System;
using Franca.Tweening;

namespace Franca
{
    /// <summary>
    /// Makes tweens. One given no manager runs on Tween's own manager when started; steps handed
    /// to a sequence or a parallel group are run by that group instead.
    /// </summary>
    public static class Tween
    {
        internal static readonly TweenManager DefaultManager = new TweenManager();

        public static DoubleTween Double(TweenManager manager = null)
        {
            return new DoubleTween(manager);
        }

        public static TweenPause Pause(double seconds, TweenManager manager = null)
        {
            return Pause(TimeSpan.FromSeconds(seconds), manager);
        }

        public static TweenPause Pause(TimeSpan duration, TweenManager manager = null)
        {
            return new TweenPause(duration, manager);
        }

        public static TweenWaitUntil WaitUntil(Func<TimeSpan, bool> condition)
        {
            return new TweenWaitUntil(condition, null);
        }

        public static TweenSequence Sequence(params IBaseTween[] tweens)
        {
            return Sequence((TweenManager)null, tweens);
        }

        public static TweenSequence Sequence(TweenManager manager, params IBaseTween[] tweens)
        {
            var sequence = new TweenSequence(manager);
            foreach (var tween in tweens)
                sequence.Add(tween);
            return sequence;
        }

        public static TweenParallel Parallel(params IBaseTween[] tweens)
        {
            return new TweenParallel(tweens);
        }

        /// <summary>
        /// Moves on the tweens started without a manager. They run on the real clock (the second
        /// argument), so they keep moving while the game clock is held, as during mode changes.
        /// </summary>
        public static void Update(TimeSpan gameTime, TimeSpan realTime)
        {
            DefaultManager.Update(realTime);
        }
    }
}
