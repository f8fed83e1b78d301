/*
 * Spawns particles that burst out of a block's rectangle and moves them with a shared per-tick
 * updater. The overloads reduce a tile or an entity to bounds plus a palette. SpawnBlockParticles
 * places four particles and SpawnRandomBlockParticle places one, and both pass them to
 * SpawnBlockParticle, which takes a pooled particle, scales its launch velocity and hands it to
 * the core. Updater then runs once per logic tick from Particle.Render, applying velocity and
 * gravity.
 */
using System;
using Franca;
using RalsaFen.Entities;
using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Particles
{
    public static class BlockParticle
    {
        public static void SpawnBlockParticles(PhysicsBlock block, TileInfo tile)
        {
            // A tile without its own palette gets a freshly constructed Palette rather than a
            // shared one.
            SpawnBlockParticles(block.Rect, tile.Palette != null ? Palette.GetOrCreatePalette(tile.Palette) : new Palette());
        }

        public static void SpawnBlockParticles(PhysicsBlock block, Entity ent)
        {
            SpawnBlockParticles(block.Rect, ent.Pal);
        }

        public static void SpawnBlockParticles(RectangleF bounds, Palette pal)
        {
            // Places one particle at the centre of each quarter of the bounds: for a 16x16 block
            // at (0,0) the positions are (4,4), (12,4), (4,12) and (12,12).
            for (int x = 0; x < 2; x++)
            {
                for (int y = 0; y < 2; y++)
                {
                    var pos = new Vector2(bounds.Left + bounds.Width * 0.25 + x * bounds.Width * 0.5,
                        bounds.Top + bounds.Height * 0.25 + y * bounds.Height * 0.5);

                    double yspd;
                    double xspd;
                    // Before the sign flip below, the top row is thrown upward harder (16 to 24)
                    // than the bottom row (0 to 8).
                    if (y == 0)
                    {
                        xspd = rnd.NextDouble() * 8.0 + 6.0;
                        yspd = rnd.NextDouble() * 8.0 + 16.0;
                    }
                    else
                    {
                        xspd = rnd.NextDouble() + 8.0f;
                        yspd = rnd.NextDouble() * 8.0;
                    }

                    // Left-column particles fly left and right-column ones fly right.
                    if (x % 2 == 0)
                        xspd = -xspd;

                    SpawnBlockParticle(pos, pal, new Vector2(xspd, -yspd));
                }
            }
        }

        public static void SpawnRandomBlockParticle(RectangleF bounds, Palette pal, Random random)
        {
            double offsetX = random.NextDouble();
            double offsetY = random.NextDouble();
            var position = new Vector2(bounds.Left + bounds.Width * 0.05 + offsetX * bounds.Width * 0.9,
                bounds.Top + bounds.Height * 0.05 + offsetY * bounds.Height * 0.9);

            double xspd = Calc.Bilinear(new Vector2(offsetX, offsetY),
                -14.0, 14.0, -8.0, 8.0);

            // An offsetY of 0 gives 24 and an offsetY of 1 gives 8, so particles near the top rise
            // fastest.
            double yspd = Calc.Lerp(24, 8, offsetY);

            SpawnBlockParticle(position, pal, new Vector2(xspd, -yspd));
        }

        public static void SpawnBlockParticle(Vector2 pos, Palette pal, Vector2 velocity)
        {
            var p = ParticlePool.Get(Assets.Get<ISprite>(AssetType.ParticleBall),
                pos, pal, true, true, 30);

            var particle = p.Value;
            particle.Velocity = velocity * scalar;
            particle.Updater = Updater;

            Core.SpawnParticle(p);
        }

        public static void Updater(Particle particle)
        {
            particle.Position += particle.Velocity * scalar;
            particle.Velocity = new Vector2(particle.Velocity.X, particle.Velocity.Y + gravity);
        }

        private static RNG rnd = new RNG();

        /// <summary>
        /// scalar is applied at spawn and again on each step. A launch speed of 16 becomes a stored
        /// velocity of 1, which moves the particle 0.0625 units per tick, while gravity adds 0.0625
        /// to the stored Y velocity each tick.
        /// </summary>
        private const float scalar = 0.0625f;
        private const float gravity = 0.0625f;
    }
}
