/*
 * Extensions on lists, arrays and sequences: shuffling, searching with a predicate, and mapping
 * and folding. FoldIf's function takes the element first and the accumulated value second.
 */
using System;
using System.Collections.Generic;

namespace TCG.ExtensionMethods
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Shuffles the list in place (Fisher-Yates, with UnityEngine.Random).
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T swap = list[i];
                list[i] = list[j];
                list[j] = swap;
            }
        }

        /// <summary>
        /// Returns a shuffled copy; the list itself is left as it is.
        /// </summary>
        public static List<T> Shuffled<T>(this IList<T> list)
        {
            var copy = new List<T>(list);
            copy.Shuffle();
            return copy;
        }

        public static bool Contains<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            foreach (var item in source)
            {
                if (predicate(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first element that matches, or default(T) when none does.
        /// </summary>
        public static T Find<T>(this T[] array, Predicate<T> predicate)
        {
            return Array.Find(array, predicate);
        }

        public static List<TResult> Map<T, TResult>(this IEnumerable<T> source, Func<T, TResult> map)
        {
            return source.MapIf(map, item => true);
        }

        public static List<TResult> MapIf<T, TResult>(this IEnumerable<T> source, Func<T, TResult> map, Func<T, bool> predicate)
        {
            var result = new List<TResult>();
            foreach (var item in source)
            {
                if (predicate(item))
                {
                    result.Add(map(item));
                }
            }
            return result;
        }

        public static TAccumulate FoldIf<T, TAccumulate>(this IEnumerable<T> source, TAccumulate seed, Func<T, TAccumulate, TAccumulate> fold, Func<T, bool> predicate)
        {
            var accumulate = seed;
            foreach (var item in source)
            {
                if (predicate(item))
                {
                    accumulate = fold(item, accumulate);
                }
            }
            return accumulate;
        }
    }
}
