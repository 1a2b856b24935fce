using System;
using System.Collections.Generic;
using System.Linq;

namespace IxnoTo.EltaNix.Common.Extensions
{
    /// <summary>
    /// When ts is null, In returns false and NotIn returns true. In and NotIn accept only value
    /// types. Pipe calls the delegate directly, so a null delegate throws.
    /// </summary>
    public static class GenericExtensions
    {
        /// <summary>
        /// Returns zero or a number of enumerable elements that qualify based on a function
        /// </summary>
        /// <typeparam name="T">The type of the enumerable collection</typeparam>
        /// <param name="ts">The enumerable collection</param>
        /// <param name="predicate">The function that determines which elements should be present</param>
        /// <returns></returns>
        public static IEnumerable<T> SafeWhere<T>(this IEnumerable<T> ts, Func<T, bool> predicate)
        {
            // A null sequence gives an empty result instead of throwing. The predicate runs
            // lazily, only when the result is enumerated, and it must not be null when ts is not
            // null.
            return (ts?.Where(predicate)) ?? Enumerable.Empty<T>();
        }

        /// <summary>
        /// Pipes the specified value through to the specified function, returning the value of the function.
        /// </summary>
        /// <typeparam name="T">The type of the input value.</typeparam>
        /// <typeparam name="R">The type of the function return.</typeparam>
        /// <param name="t">The input value.</param>
        /// <param name="func">The function.</param>
        /// <returns></returns>
        public static R Pipe<T, R>(this T t, Func<T, R> func) => func.Invoke(t);

        /// <summary>
        /// Pipes the specified value through to the specified action.
        /// </summary>
        /// <typeparam name="T">The type of the input value.</typeparam>
        /// <param name="t">The input value.</param>
        /// <param name="action">The action.</param>
        public static void Pipe<T>(this T t, Action<T> action) => action.Invoke(t);

        /// <summary>
        /// Determines if the current object is present in the enumerable collection (value types).
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="t">The object to evaluate for</param>
        /// <param name="ts">The collection to search.</param>
        /// <returns></returns>
        public static bool In<T>(this T t, params T[] ts) where T : struct => (ts != null) && ts.Contains(t);

        /// <summary>
        /// Determines if the current object is not present in the enumerable collection (value types).
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="t">The object to evaluate for</param>
        /// <param name="ts">The collection to search.</param>
        /// <returns></returns>
        public static bool NotIn<T>(this T t, params T[] ts) where T : struct => !t.In(ts);
    }
}
