using System.Diagnostics.Tracing;
using System.Security.Cryptography;

namespace RalsaFen.Maps.LayerScript
{
    /// <summary>
    /// Binary types for the LayerScript language.
    /// </summary>
    public enum LSBinaryType
    {
        /// <summary>
        /// Add is 0; the values are implicit, so reordering changes them.
        /// </summary>
        Add,
        Sub,
        Mul,
        Div,
        And,
        /// <summary>
        /// And and Or share this enum with the arithmetic operators.
        /// </summary>
        Or,
    }
}
