/*
 * Negates bool values in both binding directions, so a bound flag can drive the opposite state;
 * any other value, including null, passes through unchanged.
 */
using System;
using System.Windows.Data;

namespace TouchDesigner.TypeConverter
{
    public class BoolInverterConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
                return !(bool)value;

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
                return !(bool)value;

            return value;
        }

        #endregion
    }
}
