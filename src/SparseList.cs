/*
 * Maps non-negative integer indices to values and allows gaps. Values live in a dictionary, and
 * the occupied indices live in a sorted list that enumeration walks in ascending order. Add fills
 * the lowest free index, which it finds with a binary search over that sorted list. A version
 * counter makes an enumerator throw if the list changes while it is in use.
 */
using Franca;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;


namespace RalsaFen
{
    public class SparseList<T>:IEnumerable<KeyValuePair<int,T>>
    {
        Dictionary<int,T> values;
        /// <summary>
        /// Kept sorted ascending with no duplicates and holding exactly the keys of values; the
        /// indexer setter and RemoveAt keep the two in step, and FindFirstEmpty depends on the
        /// order.
        /// </summary>
        List<int> indices;

        /// <summary>
        /// Bumped by every change; each enumerator compares it with the snapshot taken when it was
        /// created.
        /// </summary>
        int _version;

        public SparseList()
        {
            this.values=new Dictionary<int,T>();
            this.indices=new List<int>();
        }
        /// <summary>
        /// Linear scan in ascending index order using default equality; returns -1 when the item is
        /// absent.
        /// </summary>
        public int FirstIndexOf(T item)
        {
            foreach(var kv in this)
            {
                if(EqualityComparer<T>.Default.Equals(kv.Value,item))
                    return kv.Key;
            }
            return -1;
        }
        /// <summary>
        /// Only the first match is replaced.
        /// </summary>
        public bool Replace(T item,T newValue)
        {
            int index=FirstIndexOf(item);
            if(index<0)
                return false;

            values[index]=newValue;
            _version++;
            return true;
        }
        /// <summary>
        /// Finds the lowest, non-negative index at which nothing has been inserted.
        /// </summary>
        public int FindFirstEmpty()
        {
            if(indices.Count==0)
                return 0;

            if(indices[0]!=0)
                return 0;

            // Distinct, sorted, non-negative indices whose last entry equals Count-1 must be
            // exactly 0..Count-1, so the first gap is Count; for example, [0,1,2] gives 3.
            if(indices[indices.Count-1]==indices.Count-1)
                return indices.Count;

            int lower=0;
            int upper=indices.Count-1;
            int lastContiguous=-1;

            // Indices are distinct and ascending from 0, so indices[p]==p holds for a prefix and
            // fails after the first gap; the search finds the end of that prefix. Example with
            // [0,1,3,4]: pivot 1 matches, so lower=2; then pivot 2 holds 3, so upper=1; the loop
            // stops.
            while(lower < upper)
            {
                var pivot=(lower+upper)/2;
                if(indices[pivot]==pivot)
                {
                    lower=pivot+1;
                    lastContiguous=pivot;
                }
                else
                {
                    upper=pivot-1;
                }
            }

            // The loop can stop before testing where the bounds meet, so that position is checked
            // once more; in the example, mid=1 matches and the result is 2.
            var mid=(lower+upper)/2;

            if(indices[mid]==mid)
                lastContiguous=mid;

            return lastContiguous+1;
        }
        public int Add(T item)
        {
            int point=FindFirstEmpty();

            this[point]=item;
            _version++;
            return point;
        }
        public bool ContainsIndex(int index)
        {
            return values.ContainsKey(index);
        }
        public bool ContainsItem(T item)
        {
            if(FirstIndexOf(item)<0)
                return false;

            return true;
        }
        public bool RemoveAt(int index)
        {
            if(!ContainsIndex(index))
                return false;

            // List.Remove searches linearly; values and indices are removed together to keep them
            // in step.
            indices.Remove(index);
            values.Remove(index);
            _version++;
            return true;
        }
        public bool RemoveItem(T item)
        {
            int index=FirstIndexOf(item);
            if(index<0)
                return false;

            _version++;
            return RemoveAt(index);
        }
        public Enumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        IEnumerator<KeyValuePair<int,T>> IEnumerable<KeyValuePair<int,T>>.GetEnumerator()
        {
            return GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Snapshots the version at creation; any later change through the indexer, Add, Replace or
        /// either remove method makes the next MoveNext throw.
        /// </summary>
        public struct Enumerator:IEnumerator<KeyValuePair<int,T>>
        {
            private readonly SparseList<T> list;

            private int index;
            private readonly int version;
            private KeyValuePair<int,T> current;

            internal Enumerator(SparseList<T> list)
            {
                this.list=list;
                this.index=0;
                this.version=list._version;
                this.current=default(KeyValuePair<int,T>);
            }
            public void Dispose()
            {
            }

            public bool MoveNext()
            {
                var list=this.list;
                // Casting to uint folds a negative index into the same bounds check.
                if(version==list._version&&(uint)index<(uint)list.indices.Count)
                {
                    var key=list.indices[index];
                    this.current=new KeyValuePair<int,T>(key,list.values[key]);
                    this.index++;

                    return true;
                }

                return MoveNextRare();
            }
            bool MoveNextRare()
            {
                if(version!=list._version)
                    throw new InvalidOperationException(ResourceString.Get("InvalidOperation_EnumFailedVersion"));

                // Count+1 marks a finished enumeration, so the non-generic Current throws from
                // here on.
                index=list.indices.Count+1;
                this.current=default(KeyValuePair<int,T>);
                return false;
            }

            public KeyValuePair<int,T> Current { get => current; }
            object IEnumerator.Current
            {
                get
                {
                    // Throws before the first MoveNext and after the end, while the generic
                    // Current returns the default pair in those cases instead.
                    if(index==0||index==list.indices.Count+1)
                        throw new InvalidOperationException(ResourceString.Get("InvalidOperation_EnumOpCantHappen"));

                    return Current;
                }
            }

            void IEnumerator.Reset()
            {
                if(version!=list._version)
                    throw new InvalidOperationException(ResourceString.Get("InvalidOperation_EnumFailedVersion"));

                index=0;
                current=default(KeyValuePair<int,T>);
            }
        }

        public T this[int index]
        {
            get
            {
                // A missing index gives default(T), which can't be told apart from a stored
                // default; use ContainsIndex to tell them apart.
                if(!values.TryGetValue(index,out var val))
                    return default(T);

                return val;
            }
            set
            {
                if(index<0)
                    throw new ArgumentOutOfRangeException(nameof(index));

                if(!ContainsIndex(index))
                {
                    // The complement of the miss position keeps the list sorted: with indices
                    // [0,2,5], setting 3 gets ~2 and inserts at 2, giving [0,2,3,5].
                    int searchResult=indices.BinarySearch(index);
                    // This is reached only when values lacks the key, so a hit would mean values
                    // and indices disagree.
                    if(searchResult>=0)
                        throw new InvalidOperationException($"Expected a negative number from indices.BinarySearch");

                    indices.Insert(~searchResult,index);
                }

                values[index]=value;
                _version++;
            }
        }
        public int Count { get => indices.Count; }
        /// <summary>
        /// The highest occupied index, because the list is sorted; -1 when the list is empty.
        /// </summary>
        public int LastIndex
        {
            get
            {
                if(indices.Count==0)
                    return -1;

                return indices[indices.Count-1];
            }
        }

    }
}
