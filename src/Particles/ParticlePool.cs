/*
 * Keeps a fixed set of Particle objects, created once by Init, and hands them out through
 * generation-checked ParticleRef handles. Get takes a particle from the free list, or recycles the
 * oldest in-use particle when none is free, then resets it and stamps it with a new ID. Free moves
 * it back and clears its ID so existing handles go stale. Init must run once before Get or Free.
 */
using System;
using System.Collections.Generic;
using RalsaFen.Sprites;
using Franca;

namespace RalsaFen.Particles
{
    public static class ParticlePool
    {
        public static void Init(int maxParticles)
        {
            if (particles != null)
                throw new InvalidOperationException("ParticlePool is already initiated");

            particles = new Particle[maxParticles];

            for (int i = 0; i < particles.Length; i++)
            {
                particles[i] = new Particle();
                particles[i].Reset();
            }

            free = new List<Particle>(particles);
            used = new List<Particle>(maxParticles);
        }

        public static ParticleRef Get(ISprite sprite, Vector2 position,
            bool centered = false, bool loop = false, double animSpeed = Particle.DefaultAnimSpeed,
            bool mirror = false, bool flip = false)
        {
            return Get(sprite, position, Palette.DefaultPalette, centered, loop, animSpeed,
                mirror, flip);
        }

        public static ParticleRef Get(ISprite sprite, Vector2 position, Palette palette,
            bool centered = false, bool loop = false, double animSpeed = Particle.DefaultAnimSpeed,
            bool mirror = false, bool flip = false)
        {
            Particle newParticle;
            // After Init(0) both lists are empty and the used[0] read throws, so maxParticles must
            // be at least 1.
            if (free.Count != 0)
            {
                newParticle = free[0];
                free.RemoveAt(0);
            }
            else
            {
                // Its new LatestID makes any ParticleRef still held for its previous use go stale.
                newParticle = used[0];
                // recycle the oldest particle in use; it is added back to the end below
                used.RemoveAt(0);
            }

            newParticle.Reset();
            newParticle.Sprite = sprite;
            newParticle.Position = position;
            newParticle.Palette = palette;
            newParticle.Centered = centered;
            newParticle.Loop = loop;
            newParticle.LatestID = nextID;
            newParticle.AnimSpeed = animSpeed;
            newParticle.Mirror = mirror;
            newParticle.Flip = flip;

            used.Add(newParticle);

            // IDs run from 1 to int.MaxValue and then restart at 1, never 0, so a freed particle's
            // LatestID of 0 never matches a live handle.
            if (nextID == int.MaxValue)
                // wrap around! unlikely to ever happen, but it's *possible* to happen across a long run
                nextID = 0;
            nextID++;

            return new ParticleRef(newParticle.LatestID, newParticle);
        }

        public static void Free(ParticleRef particle)
        {
            var value = particle.Value;
            // A stale handle resolves to InvalidRef, so freeing a particle twice, or after it was
            // recycled, does nothing.
            if (value == null || value == Particle.InvalidRef)
                return;

            used.Remove(value);
            free.Add(value);
            value.LatestID = 0;
        }

        private static Particle[] particles;
        private static List<Particle> free;
        private static List<Particle> used;
        private static int nextID = 1;
    }
}
