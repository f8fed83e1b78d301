using System;
using Franca;

namespace RalsaFen.Transitions
{
    /// <summary>
    /// Fades the current mode out to black or in from black over a number of real seconds, through
    /// the mode's alpha.
    /// </summary>
    public class FadeTransition : Transition
    {
        private readonly bool fadeOut;
        private readonly double seconds;
        private Mode mode;
        private TimeSpan startTime;

        public FadeTransition(bool fadeOut, double seconds)
        {
            this.fadeOut = fadeOut;
            this.seconds = seconds;
        }

        protected override void OnStart()
        {
            this.mode = Core.CurrentMode;
            this.startTime = Time.Real;
            SetAlpha(0);
        }

        protected override bool Step()
        {
            double progress = this.seconds <= 0 ? 1 : Calc.Clamp((Time.Real - this.startTime).TotalSeconds / this.seconds, 0, 1);
            SetAlpha(progress);
            return progress >= 1;
        }

        private void SetAlpha(double progress)
        {
            if (this.mode != null)
                this.mode.Alpha = this.fadeOut ? 1 - progress : progress;
        }
    }
}
