// Stand-in for the Franca engine's SineEase (written from its callers).
using System;

namespace Franca.Easing
{
    /// <summary>
    /// Quarter sine wave: 1 - cos(t * pi / 2).
    /// </summary>
    public class SineEase : EasingFormula
    {
        private SineEase(EaseMode mode)
            : base(mode)
        {
        }

        public static SineEase In { get; } = new SineEase(EaseMode.In);
        public static SineEase Out { get; } = new SineEase(EaseMode.Out);
        public static SineEase InOut { get; } = new SineEase(EaseMode.InOut);

        protected override double Formula(double t) => 1.0 - Math.Cos(t * Math.PI * 0.5);
    }
}
