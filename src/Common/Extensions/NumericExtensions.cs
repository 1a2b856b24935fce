using System;

namespace IxnoTo.EltaNix.Common.Extensions
{
    /// <summary>
    /// Each DefaultIfZero overload returns ifZero unchanged, even when ifZero is itself 0.
    /// </summary>
    public static class NumericExtensions
    {
        /// <summary>
        /// Returns a default value if the integer is 0.
        /// </summary>
        /// <param name="i">The integer.</param>
        /// <param name="ifZero">The integer to return if it is 0.</param>
        /// <returns>Either the integer or the value supplied in ifZero.</returns>
        public static int DefaultIfZero(this int i, int ifZero)
        {
            return i == 0 ? ifZero : i;
        }

        /// <summary>
        /// Returns a default value if the integer is 0.
        /// </summary>
        /// <param name="i">The integer.</param>
        /// <param name="ifZero">The integer to return if it is 0.</param>
        /// <returns>Either the integer or the value supplied in ifZero.</returns>
        public static short DefaultIfZero(this short i, short ifZero)
        {
            // The short value is promoted to int for the comparison. The result is always one of
            // the two inputs, so it cannot overflow.
            return i == 0 ? ifZero : i;
        }

        /// <summary>
        /// Returns a default value if the decimal is 0
        /// </summary>
        /// <param name="d">The Decimal.</param>
        /// <param name="ifZero">The decimal to return if it is 0.</param>
        /// <returns></returns>
        public static decimal DefaultIfZero(this decimal d, decimal ifZero)
        {
            // Decimal equality ignores scale, so 0m, 0.00m and -0m all count as zero and are
            // replaced.
            return d == 0 ? ifZero : d;
        }

        /// <summary>
        /// Determines if the integer is within a given range.
        /// </summary>
        /// <param name="i">The integer.</param>
        /// <param name="lower">The lower bound of the range.</param>
        /// <param name="upper">The upper bound of the range.</param>
        /// <returns>True or False.</returns>
        public static bool IsInRange(this int i, int lower, int upper)
        {
            // Both bounds are inclusive: IsInRange(5, 1, 5) is true. When lower is greater than
            // upper, the result is always false.
            return i >= lower && i <= upper;
        }

        /// <summary>
        /// Returns the larger of either the present value or the one passed in.
        /// </summary>
        /// <param name="d">The present value.</param>
        /// <param name="v2">The compariative value.</param>
        /// <returns>System.Decimal.</returns>
        public static decimal TakeGreater(this decimal d, decimal v2)
        {
            // Equal inputs return that value. Decimals that compare equal but differ in scale,
            // such as 1.0m and 1.00m, can come back in either form.
            return Math.Max(d, v2);
        }

        /// <summary>
        /// Returns the lower of either the present value or the one passed in.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="v2">The v2.</param>
        /// <returns>System.Decimal.</returns>
        public static decimal TakeLower(this decimal d, decimal v2)
        {
            // Same as TakeGreater with Math.Min. For example, 2.5m.TakeLower(3m) gives 2.5m.
            return Math.Min(d, v2);
        }
    }
};
