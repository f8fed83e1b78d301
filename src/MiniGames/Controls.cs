namespace RalsaFen.MiniGames
{
    /// <summary>
    /// Enumerator for relevant controls for access via <see cref="IMiniGameParent.GetInput" />.
    /// </summary>
    public enum Controls
    {
        /// <summary>
        /// The directions come first and are numbered 0 to 3.
        /// </summary>
        Up,
        Down,
        Left,
        Right,
        /// <summary>
        /// Main, Alt and Special are the action buttons; Back and Start are menu buttons.
        /// </summary>
        Main,
        Alt,
        Special,
        Back,
        /// <summary>
        /// Start is the last value, 8.
        /// </summary>
        Start,
    }
}
