namespace RalsaFen;

/// <summary>
/// Display mode: fullscreen or windowed.
/// </summary>
public enum WindowType
{
    Fullscreen,
    Windowed,
}
