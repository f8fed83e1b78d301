// Stand-in for the Franca engine's EasingFormula (written from its callers).
namespace Franca.Easing
{
    /// <summary>
    /// An easing curve given by its ease-in formula; the mode decides how it is applied.
    /// </summary>
    public abstract class EasingFormula : IEasing
    {
        /// <summary>
        /// A null mode means In, the formula as written.
        /// </summary>
        protected EasingFormula(EaseMode? mode)
        {
            this.Mode = mode ?? EaseMode.In;
        }

        public EaseMode Mode { get; }

        /// <summary>
        /// The ease-in curve, with Formula(0) = 0 and Formula(1) = 1.
        /// </summary>
        protected abstract double Formula(double t);

        public double Ease(double t)
        {
            switch (this.Mode)
            {
                case EaseMode.Out:
                    return 1.0 - this.Formula(1.0 - t);
                case EaseMode.InOut:
                    if (t < 0.5)
                        return this.Formula(t * 2.0) * 0.5;
                    return 1.0 - this.Formula((1.0 - t) * 2.0) * 0.5;
                default:
                    return this.Formula(t);
            }
        }

        public float EaseF(double t)
        {
            return (float)this.Ease(t);
        }
    }
}
