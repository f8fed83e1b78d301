/*
 * Tags a cutscene state: none, flag, boss or ending.
 */
namespace RalsaFen;

public enum CutsceneStateValue
{
    None,
    Flag,
    Boss,
    Ending,
}
