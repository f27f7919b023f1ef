// Stand-in for the namespace Enterprise.Common.Collections of the maker's general utility library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.Common.Collections
{
    /// <summary>One shared empty array per element type.</summary>
    public static class EmptyArray<T>
    {
        public static readonly T[] Instance = new T[0];
    }

    /// <summary>Sequence helpers.</summary>
    public static class EnumerableExtensions
    {
        /// <summary>Joins the items' string forms with the separator ("a; b; c").</summary>
        public static string JoinToString<T>(this IEnumerable<T> source, string separator)
        {
            return string.Join(separator, source);
        }

        /// <summary>Joins the selected strings of the items with the separator.</summary>
        public static string JoinToString<T>(this IEnumerable<T> source, string separator, Func<T, string> selector)
        {
            return string.Join(separator, source.Select(selector));
        }

        /// <summary>A sequence of the one item.</summary>
        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }

        /// <summary>
        /// Hands the items that match the predicate to the first action and the rest to the
        /// second, keeping their order.
        /// </summary>
        public static void Split<T>(this IEnumerable<T> source, Func<T, bool> predicate,
            Action<IEnumerable<T>> matchedHandler, Action<IEnumerable<T>> notMatchedHandler)
        {
            var matched = new List<T>();
            var notMatched = new List<T>();
            foreach (var item in source)
            {
                (predicate(item) ? matched : notMatched).Add(item);
            }

            matchedHandler(matched);
            notMatchedHandler(notMatched);
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
