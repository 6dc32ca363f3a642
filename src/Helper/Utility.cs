/*
 * Small general helpers: a copy made through binary serialization, array filling, percentage
 * scaling and hex-digit filtering.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;

namespace TouchDesigner.Helper
{

    public static class Utility
    {
        /// <summary>
        /// A null srcObject throws on GetType. A type not marked serializable yields default(T)
        /// instead of a copy.
        /// </summary>
        public static T CloneObject<T>(T srcObject)
        {
            //Create a new memory stream.
            using (MemoryStream memStream = new MemoryStream())
            {
                //Check if the object is serializable.
                if (srcObject.GetType().IsSerializable)
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    binaryFormatter.Serialize(memStream, srcObject);
                    memStream.Position = 0;

                    return (T)binaryFormatter.Deserialize(memStream);
                }
                return default(T);
            }

        }

        public static void Populate<T>(this T[] arr, T value)
        {
            Populate(arr, value, 0);
        }

        /// <summary>
        /// Fills from starIndex to the end of the array. An index at or past Length writes nothing,
        /// and a negative index throws.
        /// </summary>
        public static void Populate<T>(this T[] arr, T value, int starIndex)
        {
            for (int i = starIndex; i < arr.Length; i++)
            {
                arr[i] = value;
            }
        }

        public static int ConvertFromPercent(int percent, int valueRange)
        {
            return ConvertFromPercent(percent, valueRange, 0);
        }

        public static int ConvertFromPercent(int percent, int valueRange, int offset)
        {
            // Example: percent 25, valueRange 200 and offset 10 give 0.25*200=50, plus 10 = 60.
            // Convert.ToInt32 rounds halves to even, so 50% of 5 (2.5) becomes 2.
            return Convert.ToInt32(((double)percent / 100) * (double)valueRange) + offset;

        }

        // Strip off all characters except 0-9 a-f and A-F.
        public static string ExtractHexDigits(string input)
        {
            // Make a Regex to match hex digits.
            Regex rx = new Regex("[abcdefABCDEF\\d]+", RegexOptions.Compiled);
            string result = "";
            // Each character is tested on its own, and \d matches any Unicode decimal digit, not
            // only 0-9.
            foreach (char c in input)
            {
                if (rx.IsMatch(c.ToString())) result += c.ToString();
            }
            return result;
        }
    }
}
