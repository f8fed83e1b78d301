/*
 * Kinds of map trigger, with None as the zero default.
 */
namespace RalsaFen.Maps
{
    public enum TriggerType
    {
        None,
        EndOfLevelTori,
        LevelEntrance,
        Cutscene,
        LayerScript,
        Zone,
        ExitToOverworld,
    }
}
