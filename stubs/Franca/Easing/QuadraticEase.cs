// Stand-in for the Franca engine's QuadraticEase (written from its callers).
namespace Franca.Easing
{
    /// <summary>
    /// t^2.
    /// </summary>
    public class QuadraticEase : EasingFormula
    {
        private QuadraticEase(EaseMode mode)
            : base(mode)
        {
        }

        public static QuadraticEase In { get; } = new QuadraticEase(EaseMode.In);
        public static QuadraticEase Out { get; } = new QuadraticEase(EaseMode.Out);
        public static QuadraticEase InOut { get; } = new QuadraticEase(EaseMode.InOut);

        protected override double Formula(double t) => t * t;
    }
}
