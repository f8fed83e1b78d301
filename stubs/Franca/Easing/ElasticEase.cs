// Stand-in for the Franca engine's ElasticEase (written from its callers).
using System;

namespace Franca.Easing
{
    /// <summary>
    /// A spring: a sine wave of three oscillations whose size grows exponentially (springiness 3)
    /// and ends on 1.
    /// </summary>
    public class ElasticEase : EasingFormula
    {
        private const double Oscillations = 3;
        private const double Springiness = 3;

        private ElasticEase(EaseMode mode)
            : base(mode)
        {
        }

        public static ElasticEase In { get; } = new ElasticEase(EaseMode.In);
        public static ElasticEase Out { get; } = new ElasticEase(EaseMode.Out);
        public static ElasticEase InOut { get; } = new ElasticEase(EaseMode.InOut);

        protected override double Formula(double t)
        {
            double grow = (Math.Exp(Springiness * t) - 1.0) / (Math.Exp(Springiness) - 1.0);
            return grow * Math.Sin((2.0 * Math.PI * Oscillations + Math.PI * 0.5) * t);
        }
    }
}
