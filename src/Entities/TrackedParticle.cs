/*
 * Pairs a particle reference with a TrackParent flag in one read-only value.
 */
using RalsaFen.Particles;

namespace RalsaFen.Entities
{
    public readonly struct TrackedParticle
    {
        public readonly bool TrackParent;
        public readonly ParticleRef Particle;

        public TrackedParticle(bool trackParent, ParticleRef particle)
        {
            TrackParent = trackParent;
            Particle = particle;
        }
    }
}
