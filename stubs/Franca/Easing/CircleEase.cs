// Stand-in for the Franca engine's CircleEase (written from its callers).
using System;

namespace Franca.Easing
{
    /// <summary>
    /// Quarter circle: 1 - sqrt(1 - t^2).
    /// </summary>
    public class CircleEase : EasingFormula
    {
        private static readonly CircleEase easeIn = new CircleEase(EaseMode.In);
        private static readonly CircleEase easeOut = new CircleEase(EaseMode.Out);
        private static readonly CircleEase easeInOut = new CircleEase(EaseMode.InOut);

        private CircleEase(EaseMode mode)
            : base(mode)
        {
        }

        public static CircleEase In => easeIn;
        public static CircleEase Out => easeOut;
        public static CircleEase InOut => easeInOut;

        protected override double Formula(double t) => 1.0 - Math.Sqrt(Math.Max(0.0, 1.0 - t * t));
    }
}
