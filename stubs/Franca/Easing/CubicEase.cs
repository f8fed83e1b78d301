// Stand-in for the Franca engine's CubicEase (written from its callers).
namespace Franca.Easing
{
    /// <summary>
    /// t^3.
    /// </summary>
    public class CubicEase : EasingFormula
    {
        private static readonly CubicEase easeIn = new CubicEase(EaseMode.In);
        private static readonly CubicEase easeOut = new CubicEase(EaseMode.Out);
        private static readonly CubicEase easeInOut = new CubicEase(EaseMode.InOut);

        private CubicEase(EaseMode mode)
            : base(mode)
        {
        }

        public static CubicEase In => easeIn;
        public static CubicEase Out => easeOut;
        public static CubicEase InOut => easeInOut;

        protected override double Formula(double t) => t * t * t;
    }
}
