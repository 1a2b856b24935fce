/*
 * Normalizes phone numbers. RemovePhoneFormat keeps only digits, and null or empty input gives an
 * empty string. FormatPhoneNumber formats 7 digits as 123-4567 and 10 digits as (123) 456-7890.
 * Any other length is returned as bare digits.
 */
using System;
using System.Linq;

namespace IxnoTo.EltaNix.Common.Utilities
{
    public class StringUtil
    {
        public static string FormatPhoneNumber(string phoneNumber)
        {
            phoneNumber = RemovePhoneFormat(phoneNumber);
            if (phoneNumber.Length == 7)
            {
                return phoneNumber.Substring(0,3) + "-" + phoneNumber.Substring(3, 4);
            }
            if (phoneNumber.Length == 10)
            {
                return "(" + phoneNumber.Substring(0, 3) + ") " + phoneNumber.Substring(3, 3) + "-" + phoneNumber.Substring(6, 4);
            }
            return phoneNumber;
        }

        public static string RemovePhoneFormat(string phoneNumber)
        {
            if (string.IsNullOrEmpty(phoneNumber))
                return string.Empty;

            var digitsOnly = new string(phoneNumber.Where(c => char.IsDigit(c)).ToArray());

            return digitsOnly.Trim();
        }
    }
}
