/*
 * Small list helpers: a random element of a list, and an array as a new list.
 */
using System.Collections.Generic;

namespace IXBERO.Core.Utilities
{
    public static class ListExtensions
    {
        /// <summary>
        /// A random element (UnityEngine.Random); default(T) for an empty list.
        /// </summary>
        public static T PickRandom<T>(this IList<T> list)
        {
            if (list.Count == 0)
            {
                return default(T);
            }
            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        public static List<T> ToList<T>(this T[] array)
        {
            return new List<T>(array);
        }
    }
}
