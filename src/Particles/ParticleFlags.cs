namespace RalsaFen.Particles
{
    using System;

    /// <summary>
    /// Additional flags on particle systems.
    /// </summary>
    [Flags]
    public enum ParticleFlags
    {
        /// <summary>
        /// Flags; None is 0.
        /// </summary>
        None    = 0,
        /// <summary>
        /// PowerUp is bit 0, so the next flag should be 1 &lt;&lt; 1.
        /// </summary>
        PowerUp = 1 << 0,
    }
}
