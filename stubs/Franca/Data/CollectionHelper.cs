// Stand-in for the Franca engine's collection and type extension methods (written from their callers).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Franca
{
    public static class CollectionHelper
    {
        /// <summary>
        /// Adds every item to the target collection, without allocating a new list.
        /// </summary>
        public static void AddTo<T>(this IEnumerable<T> source, ICollection<T> target)
        {
            foreach (var item in source)
            {
                target.Add(item);
            }
        }

        /// <summary>
        /// Shuffles the list in place (Fisher-Yates), so the same random sequence gives the same
        /// order.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list, Random random)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }

    public static class TypeHelper
    {
        /// <summary>
        /// The first attribute of type T on the type, or null.
        /// </summary>
        public static T GetAttribute<T>(this Type type, bool inherit) where T : Attribute
        {
            return type.GetCustomAttribute<T>(inherit);
        }

        public static bool _IsValueType(this Type type)
        {
            return type.IsValueType;
        }
    }

    /// <summary>
    /// Hands out increasing ids, starting at 0.
    /// </summary>
    public class IDGenerator
    {
        private int next;

        public int GetID()
        {
            return next++;
        }
    }
}
