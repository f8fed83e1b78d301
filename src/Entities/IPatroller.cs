using System;

namespace RalsaFen.Entities
{
    /// <summary>
    /// A type which provides an offset into its patrol cycle.
    /// </summary>
    public interface IPatroller
    {
        /// <summary>
        /// The offset into a cycle of the patrol time.
        /// </summary>
        TimeSpan PatrolTimeOffset { get; }
    }
}
