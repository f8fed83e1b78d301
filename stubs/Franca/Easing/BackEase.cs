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
        private readonly double amplitude;

        public BackEase(double amplitude, EaseMode mode)
            : base(mode)
        {
            this.amplitude = amplitude;
        }

        public static BackEase In { get; } = new BackEase(0.5, EaseMode.In);
        public static BackEase Out { get; } = new BackEase(0.5, EaseMode.Out);
        public static BackEase InOut { get; } = new BackEase(0.5, EaseMode.InOut);

        protected override double Formula(double t) => t * t * t - this.amplitude * t * Math.Sin(t * Math.PI);
    }
}
