// Stand-in for the Franca engine's CubicEase (written from its callers).
namespace Franca.Easing
{
    /// <summary>
    /// t^3.
    /// </summary>
    public class CubicEase : EasingFormula
    {
        private CubicEase(EaseMode mode)
            : base(mode)
        {
        }

        public static CubicEase In { get; } = new CubicEase(EaseMode.In);
        public static CubicEase Out { get; } = new CubicEase(EaseMode.Out);
        public static CubicEase InOut { get; } = new CubicEase(EaseMode.InOut);

        protected override double Formula(double t) => t * t * t;
    }
}
