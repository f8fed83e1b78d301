// Stand-in for the Franca engine's BinaryData, IBinaryDataDotNet and SeekOrigin (written from their callers).
using System;
using System.Buffers.Binary;

namespace Franca
{
    /// <summary>
    /// A BinaryData whose bytes are a managed array.
    /// </summary>
    public interface IBinaryDataDotNet
    {
        byte[] Data { get; }
    }

    public enum SeekOrigin
    {
        Start = 0,
        Begin = Start
    }

    /// <summary>
    /// A block of bytes with a read position. Values are little endian.
    /// </summary>
    public class BinaryData : IBinaryDataDotNet
    {
        private readonly byte[] data;
        private int position;

        public BinaryData(int length)
        {
            this.data = new byte[length];
        }

        /// <summary>Copies the bytes of another BinaryData.</summary>
        public BinaryData(BinaryData other)
        {
            this.data = (byte[])other.data.Clone();
        }

        internal BinaryData(byte[] data)
        {
            this.data = data;
        }

        byte[] IBinaryDataDotNet.Data => this.data;

        public int Length => this.data.Length;

        public byte this[int index]
        {
            get => this.data[index];
            set => this.data[index] = value;
        }

        public void Seek(long offset, SeekOrigin origin)
        {
            if (offset < 0 || offset > this.data.Length) throw new ArgumentOutOfRangeException(nameof(offset));
            this.position = (int)offset;
        }

        /// <summary>Reads at the read position and moves it on by 4 bytes.</summary>
        public int ReadInt32()
        {
            int value = BinaryPrimitives.ReadInt32LittleEndian(this.data.AsSpan(this.position));
            this.position += 4;
            return value;
        }

        public double ReadDouble(int offset)
        {
            return BinaryPrimitives.ReadDoubleLittleEndian(this.data.AsSpan(offset));
        }

        public bool ReadBool(int offset)
        {
            return this.data[offset] != 0;
        }

        public void WriteDouble(double value, int offset)
        {
            BinaryPrimitives.WriteDoubleLittleEndian(this.data.AsSpan(offset), value);
        }

        public void WriteBool(bool value, int offset)
        {
            this.data[offset] = value ? (byte)1 : (byte)0;
        }

        public static void BlockCopy(BinaryData source, int sourceOffset, BinaryData destination, int destinationOffset, int count)
        {
            Buffer.BlockCopy(source.data, sourceOffset, destination.data, destinationOffset, count);
        }
    }
}
