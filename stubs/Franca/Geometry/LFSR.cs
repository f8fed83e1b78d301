// Stand-in for the Franca engine's LFSR (written from its callers).
namespace Franca
{
    /// <summary>
    /// A Galois linear feedback shift register of 2 to 32 bits with maximal-length taps: from a
    /// non-zero seed it visits every non-zero value of its width once per period of 2^bits - 1.
    /// </summary>
    public class LFSR
    {
        // Feedback masks by width, each from a primitive polynomial of that degree.
        private static readonly uint[] Taps =
        {
            0, 0, 0x3, 0x6, 0xC, 0x14, 0x30, 0x60, 0xB8, 0x110, 0x240, 0x500, 0x829, 0x100D, 0x2015,
            0x6000, 0xD008, 0x12000, 0x20400, 0x40023, 0x90000, 0x140000, 0x300000, 0x420000,
            0xE10000, 0x1200000, 0x2000023, 0x4000013, 0x9000000, 0x14000000, 0x20000029,
            0x48000000, 0x80200003,
        };

        private uint taps;
        private uint state;

        public LFSR(int bits, uint seed = 1)
        {
            this.Reset(bits, seed);
        }

        /// <summary>Steps the register once and returns its new value.</summary>
        public uint Shift()
        {
            bool low = (this.state & 1) != 0;
            this.state >>= 1;
            if (low)
            {
                this.state ^= this.taps;
            }
            return this.state;
        }

        /// <summary>Gives the register a new width and starting value.</summary>
        public void Reset(int bits, uint seed)
        {
            this.taps = Taps[bits];
            this.state = seed;
        }
    }
}
