// Stand-in for the Franca engine's BackEase (written from its callers).
using System;

namespace Franca.Easing
{
    /// <summary>
    /// Pulls back before moving on: t^3 - amplitude * t * sin(t * pi). The ease-out form
    /// overshoots 1 before settling; the shared instances use amplitude 0.5, about 13% past 1.
    /// </summary>
    public class BackEase : EasingFormula
    {
        private static readonly BackEase easeIn = new BackEase(0.5, EaseMode.In);
        private static readonly BackEase easeOut = new BackEase(0.5, EaseMode.Out);
        private static readonly BackEase easeInOut = new BackEase(0.5, EaseMode.InOut);

        private readonly double amplitude;

        public BackEase(double amplitude, EaseMode mode)
            : base(mode)
        {
            this.amplitude = amplitude;
        }

        public static BackEase In => easeIn;
        public static BackEase Out => easeOut;
        public static BackEase InOut => easeInOut;

        protected override double Formula(double t) => t * t * t - this.amplitude * t * Math.Sin(t * Math.PI);
    }
}
