using System;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;

namespace Ixbelor.Utils
{
    public static class ListUtils
    {
        public static string StringJoin(this IEnumerable<string> items, string separator = ", ") =>
            string.Join(separator, items);

        /// <summary>
        /// Index of the first item from start on that matches, or -1.
        /// </summary>
        public static int IndexOf<T>(this IReadOnlyList<T> list, Func<T, bool> predicate, int start = 0)
        {
            for (var i = start; i < list.Count; i++)
            {
                if (predicate(list[i])) return i;
            }

            return -1;
        }

        /// <summary>
        /// Any item, each equally likely; throws on an empty sequence.
        /// </summary>
        public static T PickRandom<T>(this IEnumerable<T> items)
        {
            var list = items as IReadOnlyList<T> ?? items.ToList();
            return list[Random.Range(0, list.Count)];
        }

        public static bool HasDuplicates<T>(this T[] items) => items.Distinct().Count() != items.Length;

        /// <summary>
        /// Makes list hold the items of newContents, calling onRemoved for each item that leaves
        /// and onAdded for each item that joins. Items in both are left untouched.
        /// </summary>
        public static void ReplaceContents<T>(this List<T> list, IEnumerable<T> newContents, Action<T> onRemoved, Action<T> onAdded)
        {
            var wanted = newContents.ToList();
            foreach (var item in list.Where(item => !wanted.Contains(item)).ToList())
            {
                list.Remove(item);
                onRemoved(item);
            }

            foreach (var item in wanted.Where(item => !list.Contains(item)))
            {
                list.Add(item);
                onAdded(item);
            }
        }
    }
}
