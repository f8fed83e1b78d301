// Stand-in for the Franca engine's BinaryStream and BinDataStreamReader (written from their callers).
using System.IO;

namespace Franca
{
    /// <summary>
    /// A memory stream that is written to and handed back as <see cref="BinaryData"/>, or reads
    /// a BinaryData.
    /// </summary>
    public class BinaryStream : MemoryStream
    {
        public BinaryStream()
        {
        }

        public BinaryStream(BinaryData data)
            : base(((IBinaryDataDotNet)data).Data, false)
        {
        }

        public BinaryData ToBinary()
        {
            return new BinaryData(this.ToArray());
        }
    }

    /// <summary>
    /// Reads values from a <see cref="BinaryStream"/>; disposing it closes the stream.
    /// </summary>
    public class BinDataStreamReader : BinaryReader
    {
        public BinDataStreamReader(BinaryStream stream)
            : base(stream)
        {
        }
    }
}
