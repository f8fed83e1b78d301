// Stand-in for the Franca engine's ByteArray (written from its callers).
namespace Franca.Collections
{
    /// <summary>
    /// A byte array whose managed array is reachable through <see cref="UnderlyingObject"/>.
    /// </summary>
    public class ByteArray
    {
        private readonly byte[] data;

        public ByteArray(int length)
        {
            this.data = new byte[length];
        }

        public object UnderlyingObject => this.data;

        public byte this[int index]
        {
            get => this.data[index];
            set => this.data[index] = value;
        }
    }
}
