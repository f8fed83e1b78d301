using RalsaFen;
using Xunit;

namespace RalsaFen.Tests
{
    public class SparseListTests
    {
        [Fact]
        public void AddFillsTheLowestGapFirst()
        {
            var list = new SparseList<int>();
            list[0] = 0;
            list[1] = 1;
            list[3] = 3;
            list[6] = 6;

            Assert.Equal(2, list.FindFirstEmpty());
            Assert.Equal(2, list.Add(2));
            Assert.Equal(4, list.Add(4));
            Assert.Equal(5, list.Add(5));
            Assert.Equal(7, list.Add(7));
        }
    }
}
