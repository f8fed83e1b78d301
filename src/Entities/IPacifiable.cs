using RalsaFen.Particles;

namespace RalsaFen.Entities
{

    /// <summary>
    /// Identifies enemies which can be pacified.
    /// </summary>
    public interface IPacifiable
    {
        /// <summary>
        /// Puts the enemy into its pacified state.
        /// </summary>
        void Pacify();
    }
}
