// Stand-in for the Franca engine's Franca.Compression Deflate and DeflateType (written from their callers).
using System.IO;
using System.IO.Compression;

namespace Franca.Compression
{
    public enum DeflateType
    {
        /// <summary>Raw deflate data.</summary>
        None,
        /// <summary>Deflate data with a ZLib header and checksum.</summary>
        ZLib
    }

    public static class Deflate
    {
        public static BinaryData Inflate(BinaryData data, DeflateType type)
        {
            using (var input = new BinaryStream(data))
            using (Stream inflater = type == DeflateType.ZLib ? new ZLibStream(input, CompressionMode.Decompress) : new DeflateStream(input, CompressionMode.Decompress))
            using (var output = new BinaryStream())
            {
                inflater.CopyTo(output);
                return output.ToBinary();
            }
        }
    }
}
