/*
 * Checks that SparseList<T> keeps values at explicit indices with gaps between them, that Add
 * reuses the lowest free index, and that enumeration yields index-ordered key/value pairs. Any
 * change to the list invalidates an open enumerator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace RalsaFen.Tests
{
    /// <summary>
    /// src/SparseList.cs: Add fills the lowest free index, enumeration runs in index order, and an
    /// open enumerator fails once the list changes.
    /// </summary>
    public class SparseListRulesTests
    {
        [Fact]
        public void AddFillsTheLowestGapsInOrder()
        {
            var list = new SparseList<string>();
            list[0] = "a";
            list[1] = "b";
            list[2] = "c";
            list[5] = "f";
            list[6] = "g";
            list[9] = "j";

            // Slots 0-2, 5, 6 and 9 are filled, so Adds go to 3, 4, then 7; freeing 1 makes it
            // next, then 8, then 10, after which 0-10 are all filled, giving Count 11.
            Assert.Equal(3, list.FindFirstEmpty());
            Assert.Equal(3, list.Add("d"));
            Assert.Equal(4, list.Add("e"));
            Assert.Equal(7, list.Add("h"));
            Assert.True(list.RemoveAt(1));
            Assert.Equal(1, list.Add("B"));
            Assert.Equal(8, list.Add("i"));
            Assert.Equal(10, list.Add("k"));
            Assert.Equal(10, list.LastIndex);
            Assert.Equal(11, list.Count);
            Assert.Throws<ArgumentOutOfRangeException>(() => list[-1] = "x");
        }

        [Fact]
        public void EnumerationRunsInIndexOrderAndReplaceChangesOnlyTheFirstMatch()
        {
            var list = new SparseList<string>();
            list[4] = "x";
            list[0] = "y";
            list[2] = "x";

            // Index 2 was set after index 4 but is the one replaced, so the search follows index
            // order rather than insertion order.
            Assert.True(list.Replace("x", "z"));
            Assert.False(list.Replace("missing", "z"));

            Assert.Equal(new[] { 0, 2, 4 }, list.Select(kv => kv.Key));
            Assert.Equal(new[] { "y", "z", "x" }, list.Select(kv => kv.Value));
            Assert.Equal(4, list.FirstIndexOf("x"));
        }

        [Fact]
        public void AnOpenEnumeratorThrowsAfterTheListChanges()
        {
            var list = new SparseList<int>();
            list.Add(1);
            list.Add(2);
            var e = list.GetEnumerator();
            Assert.True(e.MoveNext());

            // An Add made after MoveNext counts as a change even though no existing value moved.
            list.Add(3);

            Assert.Throws<InvalidOperationException>(() => e.MoveNext());
        }
    }
}
