/*
 * Two LayerScript execution states, Running and Paused, with Running as zero.
 */
namespace RalsaFen.Maps.LayerScript
{
    public enum LSRunState
    {
        Running,
        Paused,
    }
}
