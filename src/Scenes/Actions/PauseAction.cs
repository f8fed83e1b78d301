/*
 * Waits for Duration, measured on the real clock or the game clock from OnStart, and reports
 * progress as an alpha to onTick on each update.
 */
using Franca;
using System;

namespace RalsaFen.Scenes.Actions
{
    public class PauseAction : ISceneAction
    {
        public TimeSpan Duration { get; private set; }
        /// <summary>
        /// Valid only after OnStart has set startTime; before that, it measures from the default
        /// time of zero.
        /// </summary>
        public TimeSpan Elapsed => realTime ? Time.Real - startTime : Time.Game - startTime;

        private TimeSpan startTime;
        private bool realTime;
        private Action<double> onTick;

        public PauseAction(TimeSpan duration, bool realTime = false, Action<double> onTick = null)
        {
            Duration = duration;
            this.realTime = realTime;
            this.onTick = onTick;
        }

        public virtual void OnStart()
        {
            startTime = realTime ? Time.Real : Time.Game;
        }

        public virtual void OnEnd() { }

        public virtual void Render(SpriteBatch batch) { }

        public virtual void Update()
        {
            if (onTick != null)
            {
                onTick(Calc.Alpha(Elapsed, Duration));
            }
        }

        public virtual void UpdateCamera(GameRenderer renderer) { }

        /// <summary>
        /// A zero or negative duration makes the action inactive immediately after it starts.
        /// </summary>
        public bool IsActive => Elapsed < Duration;
    }
}
