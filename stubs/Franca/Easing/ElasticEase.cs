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

        private static readonly ElasticEase easeIn = new ElasticEase(EaseMode.In);
        private static readonly ElasticEase easeOut = new ElasticEase(EaseMode.Out);
        private static readonly ElasticEase easeInOut = new ElasticEase(EaseMode.InOut);

        private ElasticEase(EaseMode mode)
            : base(mode)
        {
        }

        public static ElasticEase In => easeIn;
        public static ElasticEase Out => easeOut;
        public static ElasticEase InOut => easeInOut;

        protected override double Formula(double t)
        {
            double grow = (Math.Exp(Springiness * t) - 1.0) / (Math.Exp(Springiness) - 1.0);
            return grow * Math.Sin((2.0 * Math.PI * Oscillations + Math.PI * 0.5) * t);
        }
    }
}
