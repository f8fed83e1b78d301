// Stand-in for the Franca engine's Buffer<T> (written from its callers).
namespace Franca.Collections
{
    /// <summary>
    /// A list of fixed capacity: when full, adding drops the oldest item. Index 0 is the oldest.
    /// </summary>
    public class Buffer<T>
    {
        private readonly T[] items;
        private int start;

        public Buffer(int capacity)
        {
            this.items = new T[capacity];
        }

        public int Count { get; private set; }

        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= this.Count) throw new System.ArgumentOutOfRangeException(nameof(index));
                return this.items[(this.start + index) % this.items.Length];
            }
        }

        public void Add(T item)
        {
            if (this.Count < this.items.Length)
            {
                this.items[(this.start + this.Count) % this.items.Length] = item;
                this.Count++;
            }
            else
            {
                this.items[this.start] = item;
                this.start = (this.start + 1) % this.items.Length;
            }
        }

        public void Clear()
        {
            System.Array.Clear(this.items);
            this.start = 0;
            this.Count = 0;
        }
    }
}
