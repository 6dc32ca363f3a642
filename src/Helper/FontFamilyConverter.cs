/*
 * Turns a non-null value into a WPF FontFamily named by its ToString text, defaulting to Verdana
 * for null; ConvertBack returns null.
 */
using System;
using System.Globalization;
using System.Windows.Media;

namespace TouchDesigner.Helper
{
    internal class FontFamilyConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            FontFamily font = new FontFamily("Verdana");

            if (value != null)
            {
                font = new System.Windows.Media.FontFamily(value.ToString());
            }

            return font;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (null);
        }

    }


}
