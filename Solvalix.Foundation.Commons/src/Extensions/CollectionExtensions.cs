using System;
using System.Collections.Generic;
using System.Linq;

namespace Solvalix.Foundation.Commons.Extensions
{
    /// <summary>
    /// Null-safe tests and small helpers on lists, arrays and dictionaries.
    /// </summary>
    public static class CollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        public static bool IsNotEmpty<T>(this IEnumerable<T> items)
        {
            return !items.IsNullOrEmpty();
        }

        /// <summary>
        /// The array's items as a new list; null gives an empty list.
        /// </summary>
        public static List<T> ToList<T>(this T[] items)
        {
            return items == null ? new List<T>() : new List<T>(items);
        }

        /// <summary>
        /// Runs the action on each item in order.
        /// </summary>
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                action(item);
            }
        }

        /// <summary>
        /// Adds the pairs; a key that is already there takes the new value.
        /// </summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> pairs)
        {
            foreach (var pair in pairs)
            {
                dictionary[pair.Key] = pair.Value;
            }
        }
    }
}
