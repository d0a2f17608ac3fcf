/*
 * Binding converter that compares an integer source with the parameter string parsed as an
 * integer: value 2 with parameter "2" gives true, with "3" gives false. A non-string parameter
 * yields UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AiryRemocon.Views
{
    public class IntBoolConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            var str = parameter as string;
            if (str == null)
            {
                return DependencyProperty.UnsetValue;
            }
            return (int)value == int.Parse(str);
        }

        /// <summary>
        /// Whatever the target value is, this returns the parameter parsed as an integer.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            var str = parameter as string;
            if (str == null)
            {
                return DependencyProperty.UnsetValue;
            }
            else if (value.Equals(true))
            {
                return int.Parse(str);
            }
            else
            {
                return int.Parse(str);
            }
        }
    }
}
