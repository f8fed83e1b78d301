// Stand-in for the Franca engine's RNG (written from its callers).
using System;

namespace Franca
{
    /// <summary>
    /// A xorshift128 generator whose whole state (the seed and X, Y, Z, W) can be read back and
    /// restored, so a saved sequence resumes where it stopped.
    /// </summary>
    public class RNG : Random
    {
        private readonly int seed;
        private uint x;
        private uint y;
        private uint z;
        private uint w;

        public RNG() : this(Environment.TickCount)
        {
        }

        public RNG(int seed) : this(seed, seed, 362436069, 521288629, 88675123)
        {
        }

        public RNG(int seed, int x, int y, int z, int w)
        {
            this.seed = seed;
            this.x = (uint)x;
            this.y = (uint)y;
            this.z = (uint)z;
            this.w = (uint)w;
            if ((this.x | this.y | this.z | this.w) == 0)
            {
                this.w = 88675123;
            }
        }

        public void GetInternalState(out int seed, out int x, out int y, out int z, out int w)
        {
            seed = this.seed;
            x = (int)this.x;
            y = (int)this.y;
            z = (int)this.z;
            w = (int)this.w;
        }

        private uint NextUInt()
        {
            uint t = this.x ^ (this.x << 11);
            this.x = this.y;
            this.y = this.z;
            this.z = this.w;
            this.w = this.w ^ (this.w >> 19) ^ t ^ (t >> 8);
            return this.w;
        }

        /// <summary>A number in [0, 1).</summary>
        protected override double Sample()
        {
            return (this.NextUInt() >> 5) * (1.0 / 134217728.0);
        }

        public override double NextDouble() => this.Sample();

        public override int Next() => (int)(this.NextUInt() >> 1);

        public override int Next(int maxValue) => (int)(this.Sample() * maxValue);

        public override int Next(int minValue, int maxValue) => minValue + (int)(this.Sample() * ((long)maxValue - minValue));
    }
}
