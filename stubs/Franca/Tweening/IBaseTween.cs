// Stand-in for the Franca engine's IBaseTween (written from its callers).
namespace Franca.Tweening
{
    public interface IBaseTween
    {
        /// <summary>
        /// Starts (or restarts) the tween on its manager.
        /// </summary>
        IBaseTween Start();

        /// <summary>
        /// Stops the tween where it is, without its finish callback.
        /// </summary>
        void Cancel();
    }
}
