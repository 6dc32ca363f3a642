/*
 * Converts hex color text into a WPF Color, or into that color's string form. Both methods follow
 * the same path: text starting with "#", "0x" or "0X" has its hex digits taken by
 * Utility.ExtractHexDigits, the digit string is brought to six or eight characters, split into
 * two-character channel pairs and parsed as bytes. Empty input, an empty digit string or a failed
 * parse yields opaque white. Other text is returned unchanged by the string method and handed to
 * WPF's ColorConverter by the Color method.
 */
using System;
using System.Globalization;
using System.Windows.Media;

namespace TouchDesigner.Helper
{
    public class ColorHelper
    {
        /// <summary>
        /// Read html color definition and convert to Wpf color
        /// </summary>
        public static string HexStringToWpfColorString(string hexColor, bool alpha)
        {
            string a = null;
            string r = null;
            string g = null;
            string b = null;
            string workColor;
            Color c = Colors.White;

            if (String.IsNullOrEmpty(hexColor))
            {
                // Colors.White prints as "#FFFFFFFF", which is the fallback result on every
                // failure path here.
                return c.ToString();
            }

            // Extract and transform digits from input string
            if (hexColor.StartsWith("#") || hexColor.StartsWith("0x") || hexColor.StartsWith("0X"))
            {
                workColor = Utility.ExtractHexDigits(hexColor);
            }
            else
            {
                // Text without a hex prefix, such as a color name, passes through untouched.
                return hexColor;
            }

            if (String.IsNullOrEmpty(workColor))
            {
                return c.ToString();
            }

            // Normalize the length: more than eight digits keep the first eight; fewer than six
            // repeat the last digit, so "ABC" becomes "ABCCCC"; seven duplicate the seventh, so
            // "1234567" becomes "12345677". Six and eight stay as they are.
            if (workColor.Length > 8)
            {
                workColor = workColor.Substring(0, 8);
            }
            else if (workColor.Length < 6)
            {
                for (int i = workColor.Length; i < 6; i++)
                {
                    workColor += workColor[workColor.Length - 1];
                }
            }
            else if (workColor.Length == 7)
            {
                workColor += workColor[6];
            }

            // Six digits read as RRGGBB with no alpha pair; eight read as AARRGGBB, so "80FF0000"
            // gives alpha 80, red FF, green 00, blue 00.
            if (workColor.Length == 6)
            {
                r = workColor.Substring(0, 2);
                g = workColor.Substring(2, 2);
                b = workColor.Substring(4, 2);
            }
            else
            {
                a = workColor.Substring(0, 2);
                r = workColor.Substring(2, 2);
                g = workColor.Substring(4, 2);
                b = workColor.Substring(6, 2);
            }

            // Main convention: always white/opaque as default
            var a1 = Byte.Parse("FF", NumberStyles.HexNumber);
            byte r1 = 0, g1 = 0, b1 = 0;

            try
            {

                // The parsed alpha is used only when alpha is requested and eight digits were
                // given; otherwise alpha stays FF.
                if (alpha && (a != null))
                {
                    a1 = Byte.Parse(a, NumberStyles.HexNumber);
                }
                r1 = Byte.Parse(r, NumberStyles.HexNumber);
                g1 = Byte.Parse(g, NumberStyles.HexNumber);
                b1 = Byte.Parse(b, NumberStyles.HexNumber);

                // FromRgb yields full opacity, so with alpha false any leading AA pair is ignored.
                if (alpha)
                {
                    c = Color.FromArgb(a1, r1, g1, b1);
                }
                else
                {
                    c = Color.FromRgb(r1, g1, b1);
                }
            }
            catch
            {
                // Byte.Parse throws on non-hex characters such as "G"; c has not been reassigned
                // yet, so this still returns white.
                return c.ToString();
            }

            return c.ToString();
        }

        /// <summary>
        /// Read html color definition and convert to Wpf color
        /// </summary>
        public static Color HexStringToColor(string hexColor, bool alpha)
        {
            string a = null;
            string r = null;
            string g = null;
            string b = null;
            string workColor;
            Color c = Colors.White;

            if (String.IsNullOrEmpty(hexColor))
            {
                return c;
            }

            // Extract and transform digits from input string
            if (hexColor.StartsWith("#") || hexColor.StartsWith("0x") || hexColor.StartsWith("0X"))
            {
                workColor = Utility.ExtractHexDigits(hexColor);
            }
            else
            {
               // Non-prefixed text is parsed by WPF's ColorConverter, which accepts names like
               // "Red", and the boxed result is cast to Color.
               return (Color)ColorConverter.ConvertFromString(hexColor);
            }

            if (String.IsNullOrEmpty(workColor))
            {
                return c;
            }
            
            if (workColor.Length > 8)
            {
                workColor = workColor.Substring(0, 8);
            }
            else if (workColor.Length < 6)
            {
                for (int i = workColor.Length; i < 6; i++)
                {
                    workColor += workColor[workColor.Length - 1];
                }
            }
            else if (workColor.Length == 7)
            {
                workColor += workColor[6];
            }
            
            if (workColor.Length == 6)
            {
                r = workColor.Substring(0, 2);
                g = workColor.Substring(2, 2);
                b = workColor.Substring(4, 2);
            }
            else
            {
                a = workColor.Substring(0, 2);
                r = workColor.Substring(2, 2);
                g = workColor.Substring(4, 2);
                b = workColor.Substring(6, 2);
            }

            // Main convention: always white/opaque as default
            var a1 = Byte.Parse("FF", NumberStyles.HexNumber);
            byte r1 = 0, g1 = 0, b1 = 0;

            try
            {

                if (alpha && (a != null))
                {
                    a1 = Byte.Parse(a, NumberStyles.HexNumber);
                }
                r1 = Byte.Parse(r, NumberStyles.HexNumber);
                g1 = Byte.Parse(g, NumberStyles.HexNumber);
                b1 = Byte.Parse(b, NumberStyles.HexNumber);

                if (alpha)
                {
                    c = Color.FromArgb(a1, r1, g1, b1);
                }
                else
                {
                    c = Color.FromRgb(r1, g1, b1);
                }
            }
            catch
            {
                // Any parse failure returns plain white, matching the string method's fallback.
                return Colors.White;
            }
            
            return c;
        }

    }
}
