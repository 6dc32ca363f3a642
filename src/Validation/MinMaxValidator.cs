/*
 * Integer range checks for WPF input. A ValidationRule parses the entered text and compares it
 * with Min and Max, which can optionally come from a bindable DependencyObject wrapper. The file
 * also holds a generic clamp helper and a builder for the hint text.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TouchDesigner.Validation
{
    // How To: http://stackoverflow.com/questions/538030/how-to-specify-value-range-when-using-the-inumericupdown-control

    public class MinMaxValidationDepWrapper : DependencyObject
    {
        /// <summary>
        /// The defaults are Int32.MinValue and Int32.MaxValue, so an unset bound does not restrict
        /// the value.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty = 
            DependencyProperty.Register("MinValue", typeof(int), typeof(MinMaxValidationDepWrapper), new FrameworkPropertyMetadata(Int32.MinValue));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(int), typeof(MinMaxValidationDepWrapper), new FrameworkPropertyMetadata(Int32.MaxValue));

        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }
        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }
    }

    /// <summary>
    /// ValidationRule is not a DependencyObject, so its Min and Max cannot be bound. Assigning
    /// Wrapper lets bound limits reach the rule.
    /// </summary>
    public class MinMaxValidationRule : ValidationRule
    {
        private int _min;
        private int _max;

        public MinMaxValidationRule()
        {
            _min = Int32.MinValue;
            _max = Int32.MaxValue;
        }

        public int Min
        {
            get { return _min; }
            set { _min = value; }
        }

        public int Max
        {
            get { return _max; }
            set { _max = value; }
        }

        public MinMaxValidationDepWrapper Wrapper { get; set; }

        /// <summary>
        /// An empty string counts as 0 and is range-checked as such. A non-string value, null, or
        /// an unparsable or overflowing number is caught and reported as invalid together with the
        /// exception message.
        /// </summary>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            int parsedValue = 0;

            try
            {
                if (((string)value).Length > 0)
                    parsedValue = Int32.Parse((String)value);
            }
            catch (Exception e)
            {
                return new ValidationResult(false, "Illegal characters or " + e.Message);
            }
            // The wrapper's limits overwrite Min and Max on every call, so values set directly are
            // lost once a wrapper is assigned.
            if (Wrapper != null)
            {
                Min = Wrapper.MinValue;
                Max = Wrapper.MaxValue;
            }

            if ((parsedValue < Min) || (parsedValue > Max))
            {
                return new ValidationResult(false, "Minimum: " + Min + "\nMaximum: " + Max);
            }
            return new ValidationResult(true, null);
        }
    }

    public class SimpleMinMaxValidator
    {
        private static string   language;

        public static string Language
        {
            get { return language; }
            set { language = value; }
        }

        /// <summary>
        /// Clamps any comparable value. Example: value 12, min 0, max 10 fails the max check, sets
        /// value to 10 if makeValid is set, and returns false. The min check runs first and at most
        /// one bound is applied per call. Language must be non-null.
        /// </summary>
        public static Boolean Validate<T>(ref T value, T min, T max, Boolean makeValid, ErrorInfo error)  where T : IComparable<T>
        {
            if (Language == null)
                throw new InvalidOperationException("SimpleMinMaxValidator is not initialized.");

            var validated = true; 

            // if actual < min then result < 0
            if (value.CompareTo(min) < 0)
            {
                validated = false;
                T   val = min;

                if (makeValid == true)
                    value = val;

                if (error != null)
                    error.ErrorText = "Der Wert darf nich kleiner sein als " + val;
            }
            // if actual > max then result > 0
            else if (value.CompareTo(max) > 0)
            {
                validated = false;
                T   val = max;

                if (makeValid == true)
                    value = val;

                if (error != null)
                    error.ErrorText = "Der Wert darf nich größer sein als " + val;
            }
            return validated;
        }
    }

    public static class ValidationHelper
    {
        /// <summary>
        /// Returns an empty string unless both limits are given.
        /// </summary>
        public static String BuildMinMaxViolationHint(object  minValue, object maxValue)
        {
            String  ret = String.Empty;

            if (minValue != null && maxValue != null)
            {
                ret = "Minimum: " + minValue + "\nMaximum: " + maxValue;
            }

            return ret;
        }
    }
}
