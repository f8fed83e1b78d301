namespace RalsaFen.Maps.LayerScript
{
    /// <summary>
    /// Unary operators for use in the LayerScript language.
    /// </summary>
    public enum LSUnaryType {
        /// <summary>
        /// Neg is 0.
        /// </summary>
        Neg,
        /// <summary>
        /// Not is the only other unary operator.
        /// </summary>
        Not,
    }
}
