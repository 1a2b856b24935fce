using System;
using System.Collections.Generic;
using System.Linq;

namespace IxnoTo.EltaNix.Common.Extensions
{
    /// <summary>
    /// Extensions on the string type.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Returns True if the string is null or contains an empty string.
        /// </summary>
        /// <param name="str">The string.</param>
        /// <returns><c>true</c> if the string contains an empty string or is null, <c>false</c> otherwise.</returns>
        public static bool IsNullOrEmpty(this string str)
        {
            return String.IsNullOrEmpty(str);
        }

        /// <summary>
        /// Returns True if the string is not null and has at least one character (even if just a space).
        /// </summary>
        /// <param name="str">The string.</param>
        /// <returns><c>true</c> if the string does not contain an empty string nor is null, <c>false</c> otherwise.</returns>
        public static bool NotNullOrEmpty(this string str)
        {
            // Whitespace counts as content, so " " is not null or empty.
            return !str.IsNullOrEmpty();
        }

        /// <summary>
        /// Formats the string if not null or empty.
        /// </summary>
        /// <param name="str">The string.</param>
        /// <param name="format">The format function.</param>
        /// <returns>System.String.</returns>
        public static string FormatIfNotNullOrEmpty(this string str, Func<string, string> format)
        {
            // The format function is never called for null or "". Null comes back as null and ""
            // comes back as "".
            return str.NotNullOrEmpty() ? format(str) : str;
        }
        
        /// <summary>
        /// Joins the elements of a sequence of strings together with a given separator omitting nulls and empty strings.
        /// </summary>
        /// <param name="vals">The sequence of strings.</param>
        /// <param name="separator">The separator character.</param>
        /// <returns>The string containing the joined values.</returns>
        public static string ToSeparatedString(this IEnumerable<string> vals, string separator)
        {
            // Entries that are only whitespace are kept. With "-", { "a", null, "", " b" } becomes
            // "a- b". A null sequence gives "".
            return String.Join(separator, vals.SafeWhere(v => v.NotNullOrEmpty()));
        }

        
        /// <summary>
        /// Joins the elements of a sequence of strings together with a given separator omitting nulls and empty strings.
        /// </summary>
        /// <param name="vals">The sequence of strings.</param>
        /// <param name="separator">The separator character.</param>
        /// <returns>The string containing the joined values.</returns>
        public static string ToSeparatedString(this IEnumerable<string> vals, char separator)
        {
            // This calls the char-separator overload of String.Join, with the same filtering as
            // the string version.
            return String.Join(separator, vals.SafeWhere(v => v.NotNullOrEmpty()));
        }

        /// <summary>
        /// Joins the elements of a sequence of strings together with a comma separator omitting nulls and empty strings.
        /// </summary>
        /// <param name="vals">The sequence of strings.</param>
        /// <returns>The string containing the joined values.</returns>
        public static string ToCommaSeparated(this IEnumerable<string> vals)
        {
            // No space follows the comma: { "x", null, "y" } becomes "x,y".
            return vals.ToSeparatedString(',');
        }

        /// <summary>
        /// Joins the elements of a sequence of integers together with a comma separator.
        /// </summary>
        /// <param name="toJoin">The sequence of integers.</param>
        /// <returns>The string containing the joined values.</returns>
        /// <remarks>From SSE-2072.</remarks>
        public static string ToCommaSeparated(this IEnumerable<int> toJoin)
        {
            // A null or empty sequence returns null, not "". The string overload returns "" in
            // that case.
            if (toJoin == null || toJoin.Any() == false)
                return null;

            // For example, { 1, 2, 3 } becomes "1,2,3". The sequence is enumerated twice, once by
            // Any and once by Join.
            return String.Join(",", toJoin);
        }

        /// <summary>
        /// Returns a new nullable integer whose value is the string converted to an integer.
        /// </summary>
        /// <param name="s">The string containing an integer.</param>
        /// <returns></returns>
        public static int? TryParseInt(this string s)
        {
            int parsed;

            //if null content - just return default
            if (String.IsNullOrEmpty(s))
            {
                // Null and "" return null before parsing. int.TryParse would also fail on these.
                return null;
            }

            // int.TryParse allows surrounding whitespace and uses the current culture. " 12 "
            // gives 12. Out-of-range input such as "99999999999" gives null instead of throwing.
            return int.TryParse(s, out parsed) ? (int?) parsed : (int?) null;
        }

        /// <summary>
        /// Returns an array of integers parsed from the string content split by the separator character.
        /// </summary>
        /// <param name="s">The content to parse</param>
        /// <param name="separator">The separator character</param>
        /// <returns>The array of integers from the split content</returns>
        public static int[] TryParseSeparatedIntList(this string s, char separator) =>
            s?.Split(separator)              //create string array of ints
                .Select(v => v.TryParseInt())  //convert int strings to nullable ints
                .Where(v => v.HasValue)        //remove nulls (any empty string will be removed here)
                .Select(v => v.Value)          //get value of any int? parsed values
                .ToArray() ?? Array.Empty<int>(); // return empty array if no items

        /// <summary>
        /// Parses a string of comma separated values to an array of integer values.
        /// </summary>
        /// <param name="s">The content to parse.</param>
        /// <returns>The array of integers parsed from the comma separated content.</returns>
        /// <remarks>From SSE-2072.</remarks>
        public static int[] TryParseCommaSeparatedIntList(this string s) => s.TryParseSeparatedIntList(',');
    }
}
