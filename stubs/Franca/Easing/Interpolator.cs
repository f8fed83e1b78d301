// Stand-in for the Franca engine's Interpolator (written from its callers: one file imports it
// with `using static` and calls none of its members).
namespace Franca.Easing
{
    public static class Interpolator
    {
    }
}
