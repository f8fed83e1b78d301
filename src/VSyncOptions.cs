namespace RalsaFen;

/// <summary>
/// Vertical sync mode: default, adaptive or off.
/// </summary>
public enum VSyncOptions
{
    Default,
    Adaptive,
    Off,
}
