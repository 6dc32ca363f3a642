/*
 * An extension method that uppercases only the first character, using current-culture rules, and
 * leaves the rest unchanged. Null or empty input throws ArgumentException.
 */
using System;

namespace TouchDesigner.Helper
{

    public static class StringHelper
    {
        public static string FirstLetterToUpperCase(this string s)
        {
            if (String.IsNullOrEmpty(s))
                throw new ArgumentException("There is no first letter");

            char[] a = s.ToCharArray();
            a[0] = char.ToUpper(a[0]);
            return new string(a);
        }
    }
}
