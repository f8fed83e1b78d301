/*
 * Checks SparseList behaviour in one pass over a single list, logging each failed check to the
 * console rather than stopping. Each step builds on the list left by the step before, so the
 * expected counts and indices depend on this order.
 */
using System;
using System.Linq;

namespace RalsaFen
{
    public static class SparseListTests
    {
        public static void RunTests()
        {
            var list = new SparseList<int>();
            Assert(list.FindFirstEmpty() == 0, "l.FindFirstEmpty() == 0");
            Assert(list.Count == 0, "l.Count == 0");
            Assert(list.LastIndex == -1, "l.LastIndex == -1");
            for(int i = 0; i < 8; i++)
            {
                list.Add(100 + i);
            }

            Assert(list.Count == 8, "l.Count == 8");
            Assert(list.LastIndex == 7, "l.LastIndex == 7");
            Assert(list.FindFirstEmpty() == 8, "l.FindFirstEmpty() == 8");

            // Writing to the first empty index keeps the indices contiguous, so the next Add goes
            // to 9.
            list[8] = 8;

            list.Add(9);

            Assert(list.Count == 10, "l.Count == 10");
            Assert(list.LastIndex == 9, "l.LastIndex == 9");

            int prevIndex = -1;
            foreach(var p in list)
            {
                Assert(p.Key - prevIndex == 1, "contiguous indices check");
                prevIndex = p.Key;
            }

            // These leave gaps at 10, 13, 14, 15 and 17. Count is 14 (indices 0 to 9 plus four set
            // ones), and LastIndex follows the highest index, 18.
            list[12] = 12;
            list[16] = 16;
            list[18] = 18;

            list[11] = 11;

            Assert(list.Count == 14, "l.Count == 14");
            Assert(list.LastIndex == 18, "l.LastIndex == 18");
            {
                int ind2 = -1;
                foreach(var p in list)
                {
                    Assert(p.Key > ind2, "ascending indices check 1");
                    ind2 = p.Key;
                }
            }
            // The lowest unused index is now the gap at 10.
            Assert(list.FindFirstEmpty() == 10, "l.FindFirstEmpty() == 10");

            Assert(list.FirstIndexOf(100) == 0, "l.FirstIndexOf(100) == 0");
            Assert(list.FirstIndexOf(8) == 8, "l.FirstIndexOf(8) == 8");
            Assert(list.FirstIndexOf(11) == 11, "l.FirstIndexOf(11) == 11");
            Assert(list.FirstIndexOf(105) == 5, "l.FirstIndexOf(105) == 5");
            Assert(list.FirstIndexOf(999) < 0, "l.FirstOrDefault(999) < 0");

            // The tests expect Replace to match by value: after 11 becomes 55 no item equals 11,
            // so the second call must fail.
            Assert(list.Replace(11, 55), "l.Replace(11, 55)");
            Assert(list[11] == 55, "l[11] == 55");

            Assert(!list.Replace(11, 88), "!l.Replace(11, 88)");

            // Add fills the lowest gap each time: 10 first, then 13 because 11 and 12 are taken,
            // then 14.
            Assert(list.Add(99910) == 10, "l.Add(99910) == 10");
            Assert(list.Add(99913) == 13, "l.Add(99913) == 13");
            Assert(list.Add(99914) == 14, "l.Add(99914) == 14");
            
            Assert(list.ContainsIndex(0), "l.ContainsIndex(0)");
            Assert(!list.ContainsIndex(12345), "!l.ContainsIndex(12345)");
            Assert(!list.ContainsItem(0), "!l.ContainsItem(0)");
            Assert(list.ContainsItem(99914), "l.ContainsItem(99914)");

            Assert(list.RemoveAt(0), "l.RemoveAt(0)");
            Assert(!list.RemoveAt(12345), "!l.RemoveAt(12345)");
            // Removing the same index twice fails the second time.
            Assert(!list.RemoveAt(0), "!l.RemoveAt(0)");

            Assert(list.RemoveItem(99914), "l.RemoveItem(99914)");
            Assert(!list.RemoveItem(12345), "!l.RemoveItem(12345)");

            // Reading an absent index is expected to return default(int) rather than throw.
            Assert(list[12345] == 0, "l[12345] == default(int)");
            Assert(list[1] == 101, "l[1] == 101");
            Assert(list[18] == 18, "l[18] == 18");

            list[17] = 889900;

            Assert(list[17] == 889900, "l[17] == 889900");

            bool threwException = false;
            try
            {
                // Writing to a negative index is expected to throw ArgumentOutOfRangeException.
                list[-1] = 9;
            }
            catch(ArgumentOutOfRangeException)
            {
                threwException = true;
            }
            Assert(threwException, "threwException");

            {
                int ind2 = -1;
                foreach(var p in list)
                {
                    Assert(p.Key > ind2, "ascending indices check 2");
                    ind2 = p.Key;
                }
            }

        }

        /// <summary>
        /// Failures are only logged, so a run never throws from here.
        /// </summary>
        static void Assert(bool condition, string message)
        {
            if(!condition)
            {
                Console.WriteLine("SparseListTests failed test: "+message);
            }
        }
    }
}
