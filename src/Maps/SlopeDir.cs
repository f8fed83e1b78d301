/*
 * Byte-sized slope direction: Neither, Left or Right, with Neither as zero.
 */
using Franca;

namespace RalsaFen.Maps
{
    public enum SlopeDir : byte {
        Neither = 0,
        Left    = 1,
        Right   = 2,
    }
}
