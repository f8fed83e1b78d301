/*
 * EleOrb states: None, Unpowered or Powered, with None as zero.
 */
namespace RalsaFen.Scenes
{
    public enum EleOrbState
    {
        None,
        Unpowered,
        Powered,
    }
}
