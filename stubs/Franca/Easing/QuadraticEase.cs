// Stand-in for the Franca engine's QuadraticEase (written from its callers).
namespace Franca.Easing
{
    /// <summary>
    /// t^2.
    /// </summary>
    public class QuadraticEase : EasingFormula
    {
        private static readonly QuadraticEase easeIn = new QuadraticEase(EaseMode.In);
        private static readonly QuadraticEase easeOut = new QuadraticEase(EaseMode.Out);
        private static readonly QuadraticEase easeInOut = new QuadraticEase(EaseMode.InOut);

        private QuadraticEase(EaseMode mode)
            : base(mode)
        {
        }

        public static QuadraticEase In => easeIn;
        public static QuadraticEase Out => easeOut;
        public static QuadraticEase InOut => easeInOut;

        protected override double Formula(double t) => t * t;
    }
}
