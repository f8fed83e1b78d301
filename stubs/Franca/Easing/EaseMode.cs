// Stand-in for the Franca engine's EaseMode (written from its callers).
namespace Franca.Easing
{
    /// <summary>
    /// Which end of the curve a formula eases: In runs the formula as written, Out mirrors it,
    /// InOut runs In over the first half and Out over the second.
    /// </summary>
    public enum EaseMode
    {
        In,
        Out,
        InOut,
        EaseOut = Out,
    }
}
