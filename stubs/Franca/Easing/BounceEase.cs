// Stand-in for the Franca engine's BounceEase (written from its callers).
using System;

namespace Franca.Easing
{
    /// <summary>
    /// A ball dropped under gravity: some full parabolic hops, each wider than the last by the
    /// bounciness factor, then a final half hop that lands on 1.
    /// </summary>
    public class BounceEase : EasingFormula
    {
        private readonly int bounces;
        private readonly double bounciness;

        public BounceEase(int bounces, double bounciness, EaseMode mode = EaseMode.Out)
            : base(mode)
        {
            this.bounces = bounces;
            this.bounciness = bounciness;
        }

        public static BounceEase In { get; } = new BounceEase(3, 2.0, EaseMode.In);
        public static BounceEase Out { get; } = new BounceEase(3, 2.0, EaseMode.Out);
        public static BounceEase InOut { get; } = new BounceEase(3, 2.0, EaseMode.InOut);

        protected override double Formula(double t)
        {
            // In units where the last half hop is 1 wide and 1 high, the hop k places before it
            // is 2 * r^k wide and (r^k)^2 high, with r = 1 / bounciness.
            double r = 1.0 / this.bounciness;
            double total = 1.0;
            for (int k = 1; k <= this.bounces; k++)
                total += 2.0 * Math.Pow(r, k);

            double x = Math.Clamp(t, 0.0, 1.0) * total;
            for (int k = this.bounces; k >= 1; k--)
            {
                double half = Math.Pow(r, k);
                if (x < half * 2.0)
                {
                    double d = x - half;
                    return half * half - d * d;
                }
                x -= half * 2.0;
            }
            double rest = 1.0 - x;
            return 1.0 - rest * rest;
        }
    }
}
