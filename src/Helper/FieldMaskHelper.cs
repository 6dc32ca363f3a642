/*
 * Trims a typed numeric password to a digit limit, with UInt32 and UInt16 overloads that share the
 * same logic. An in-range value is accepted unchanged. An out-of-range value is rewritten only
 * when it has more than maxChars digits; the method then returns true if the shortened digits
 * parse, writing them back through the ref value.
 */
using System;

namespace TouchDesigner.Helper
{
    /// <summary>
    /// Helper class for dynamic INT mask implementation
    /// </summary>
    public static class FieldMaskHelper
    {
        public static bool ValidNumericPasswordWithOverride(UInt32 minVal, UInt32 maxVal, int maxChars, UInt32 oldValue, ref UInt32 value)
        {
            bool ret = true;
            // Main filter condition of value range
            if ((value < minVal) || (value > maxVal))
            {
                string vStr = value.ToString();
                string oldStr = oldValue.ToString();
                ret = false;

                // With maxChars 4 and old value 1234, typing up to 12345 matches the old prefix,
                // so the first digit is dropped and value becomes 2345; 56789 does not match, so
                // its first four digits give 5678.
                if (vStr.Length > maxChars)
                {
                    vStr = vStr.Substring(0, maxChars);
                    int i = vStr.CompareTo(oldStr);
                    if (i == 0)
                    {
                        vStr = value.ToString();
                        vStr = vStr.Substring(1);
                        if (UInt32.TryParse(vStr, out value))
                        {
                            ret = true;
                        }
                    }
                    else
                    {
                        vStr = vStr.Substring(0, maxChars);
                        if (UInt32.TryParse(vStr, out value))
                        {
                            ret = true;
                        }
                    }
                }
            }

            // A true result after trimming means parsing succeeded; the shortened value is not
            // tested against minVal and maxVal again.
            return ret;
        }

        public static bool ValidNumericPasswordWithOverride(UInt16 minVal, UInt16 maxVal, int maxChars, UInt16 oldValue, ref UInt16 value)
        {
            bool ret = true;
            // Main filter condition of value range
            if ((value < minVal) || (value > maxVal))
            {
                string vStr = value.ToString();
                string oldStr = oldValue.ToString();
                ret = false;

                if (vStr.Length > maxChars)
                {
                    vStr = vStr.Substring(0, maxChars);
                    int i = vStr.CompareTo(oldStr);
                    if (i == 0)
                    {
                        vStr = value.ToString();
                        vStr = vStr.Substring(1);
                        if (UInt16.TryParse(vStr, out value))
                        {
                            ret = true;
                        }
                    }
                    else
                    {
                        vStr = vStr.Substring(0, maxChars);
                        if (UInt16.TryParse(vStr, out value))
                        {
                            ret = true;
                        }
                    }
                }
            }

            return ret;
        }

    }
}
