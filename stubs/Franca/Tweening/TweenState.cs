// Stand-in for the Franca engine's TweenState (written from its callers).
namespace Franca.Tweening
{
    /// <summary>
    /// Stop, the default, is both "not started" and "finished or cancelled".
    /// </summary>
    public enum TweenState
    {
        Stop,
        Running,
    }
}
