namespace RalsaFen.Entities
{

    /// <summary>
    /// Input state: None is the default, then Down and Held.
    /// </summary>
    public enum InputType
    {
        /// <summary>
        /// First value, so a default InputType is None.
        /// </summary>
        None,
        Down,
        Held,
        /// <summary>
        /// Given without the held flag, as on a fresh press.
        /// </summary>
        Up
    }
}
