/*
 * Turns bound numbers into a Rect. Two values give a size placed at (0,0), and four or more give
 * x, y, width and height, with any extra values ignored. Null input or a count of 0, 1 or 3 gives
 * a Rect with every field 0.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace TouchDesigner.TypeConverter
{
    public class RectConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double x = 0.0;
            double y = 0.0;
            double w = 0.0;
            double h = 0.0;

            if (values == null || (values.Length != 2 && values.Length < 4))
            {
                return new Rect();
            }

            if (values.Length == 2)
            {
                // for direct use in Canvas object. Pos will be handled separately
                w = System.Convert.ToDouble(values[0]);
                h = System.Convert.ToDouble(values[1]);
            }
            else
            {
                x = System.Convert.ToDouble(values[0]);
                y = System.Convert.ToDouble(values[1]);
                w = System.Convert.ToDouble(values[2]);
                h = System.Convert.ToDouble(values[3]);
            }

            // The Rect constructor throws ArgumentException when a width or height is negative.
            return new Rect(x, y, w, h);
        }

        public object[] ConvertBack(Object value,
                Type[] targetTypes,
                Object parameter,
                CultureInfo culture)
        {
            // Conversion works one way only; binding back from a Rect throws
            // NotSupportedException.
            throw new System.NotSupportedException();
        }
    }
}
