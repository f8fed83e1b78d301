/*
 * Chooses GZip or zlib framing for DEFLATE-compressed data.
 */
using System.Diagnostics.CodeAnalysis;

namespace RalsaFen;

public enum CompressionAlgorithm
{
    GZip,
    ZLib
}
