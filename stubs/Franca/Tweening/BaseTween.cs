// Stand-in for the Franca engine's tween base (written from its callers): the timing and the
// start/finish callbacks shared by every tween.
using System;

namespace Franca.Tweening
{
    public abstract class BaseTween : IBaseTween
    {
        private readonly TweenManager manager;

        protected BaseTween(TweenManager manager)
        {
            this.manager = manager;
        }

        public TweenState State { get; private set; }

        /// <summary>
        /// The manager's clock reading at this tween's last update; null until its first update,
        /// which counts as its starting moment.
        /// </summary>
        internal TimeSpan? LastTime;

        internal Action StartHandler;
        internal Action FinishHandler;

        IBaseTween IBaseTween.Start() => this.StartTween();

        /// <summary>
        /// Begins the tween and hands it to its manager, or to Tween's own manager when it has none.
        /// </summary>
        internal BaseTween StartTween()
        {
            this.Begin();
            (this.manager ?? Tween.DefaultManager).Add(this);
            return this;
        }

        public void Cancel()
        {
            this.State = TweenState.Stop;
        }

        /// <summary>
        /// Resets to the beginning, sets Running and calls the start callback. A sequence calls this
        /// on each step as it reaches it.
        /// </summary>
        internal void Begin()
        {
            this.LastTime = null;
            this.State = TweenState.Running;
            this.Reset();
            this.StartHandler?.Invoke();
        }

        /// <summary>
        /// Moves the tween on by the given time. When it finishes, returns the part of the time it
        /// did not use, so a sequence can pass it to the next step; otherwise returns zero.
        /// </summary>
        internal TimeSpan Advance(TimeSpan delta)
        {
            if (this.State != TweenState.Running)
                return delta;
            TimeSpan left = this.Step(delta, out bool done);
            if (!done || this.State != TweenState.Running)
                return TimeSpan.Zero;
            this.State = TweenState.Stop;
            this.FinishHandler?.Invoke();
            return left;
        }

        protected abstract void Reset();

        protected abstract TimeSpan Step(TimeSpan delta, out bool done);
    }

    /// <summary>
    /// Gives the fluent calls the type of the tween they are made on.
    /// </summary>
    public abstract class BaseTween<T> : BaseTween where T : BaseTween<T>
    {
        protected BaseTween(TweenManager manager)
            : base(manager)
        {
        }

        public T Start() => (T)this.StartTween();

        public T OnStart(Action action)
        {
            this.StartHandler += action;
            return (T)this;
        }

        public T OnFinish(Action action)
        {
            this.FinishHandler += action;
            return (T)this;
        }
    }
}
