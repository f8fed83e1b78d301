/*
 * A generation-checked handle to a pooled Particle: it stores the ID the pool stamped on the
 * particle, and Value returns the shared dead InvalidRef once that particle has been freed or
 * handed out again.
 */
using System;

namespace RalsaFen.Particles
{
    public readonly struct ParticleRef
    {
        private readonly Particle value;

        public Particle Value
        {
            get
            {
                if (value == null || value.LatestID != ID)
                    return Particle.InvalidRef;

                return value;
            }
        }

        public readonly int ID;

        public ParticleRef(int id, Particle value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value), $"{nameof(ParticleRef)} must have a non-null {nameof(Particle)} reference");
            ID = id;
            this.value = value;
        }
    }
}
