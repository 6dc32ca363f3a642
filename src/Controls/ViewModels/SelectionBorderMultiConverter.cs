/*
 * Multi-binding converter that returns the first bound value if it is non-null and otherwise the
 * second, returns null when fewer than two values arrive, and refuses to convert back.
 */
using System;
using System.Windows.Data;

namespace TouchDesigner.Controls.ViewModels
{
    class SelectionBorderMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length > 1)
            {
                if (values[0] != null) return values[0];
                else return values[1];
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
