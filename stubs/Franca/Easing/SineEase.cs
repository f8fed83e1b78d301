// Stand-in for the Franca engine's SineEase (written from its callers).
using System;

namespace Franca.Easing
{
    /// <summary>
    /// Quarter sine wave: 1 - cos(t * pi / 2).
    /// </summary>
    public class SineEase : EasingFormula
    {
        private static readonly SineEase easeIn = new SineEase(EaseMode.In);
        private static readonly SineEase easeOut = new SineEase(EaseMode.Out);
        private static readonly SineEase easeInOut = new SineEase(EaseMode.InOut);

        private SineEase(EaseMode mode)
            : base(mode)
        {
        }

        public static SineEase In => easeIn;
        public static SineEase Out => easeOut;
        public static SineEase InOut => easeInOut;

        protected override double Formula(double t) => 1.0 - Math.Cos(t * Math.PI * 0.5);
    }
}
