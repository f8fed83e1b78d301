// Stand-in for the Franca engine's CircleEase (written from its callers).
using System;

namespace Franca.Easing
{
    /// <summary>
    /// Quarter circle: 1 - sqrt(1 - t^2).
    /// </summary>
    public class CircleEase : EasingFormula
    {
        private CircleEase(EaseMode mode)
            : base(mode)
        {
        }

        public static CircleEase In { get; } = new CircleEase(EaseMode.In);
        public static CircleEase Out { get; } = new CircleEase(EaseMode.Out);
        public static CircleEase InOut { get; } = new CircleEase(EaseMode.InOut);

        protected override double Formula(double t) => 1.0 - Math.Sqrt(Math.Max(0.0, 1.0 - t * t));
    }
}
