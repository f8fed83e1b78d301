// Stand-in for the Franca engine's PowerEase (written from its callers).
using System;

namespace Franca.Easing
{
    /// <summary>
    /// t raised to the given power.
    /// </summary>
    public class PowerEase : EasingFormula
    {
        private readonly double power;

        public PowerEase(double power, EaseMode mode)
            : base(mode)
        {
            this.power = power;
        }

        protected override double Formula(double t) => Math.Pow(Math.Max(0.0, t), this.power);
    }
}
