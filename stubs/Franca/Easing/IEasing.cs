// Stand-in for the Franca engine's IEasing (written from its callers).
namespace Franca.Easing
{
    /// <summary>
    /// Maps a progress value from 0 to 1 onto an eased value.
    /// </summary>
    public interface IEasing
    {
        double Ease(double t);
    }
}
