/*
 * Maps a true bool, or a bool? holding true, to Visible, and anything else, including null, a
 * bool? without a value or another type, to Collapsed. ConvertBack returns true only for Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Earthquakes.Converters
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            bool rv = false;
            if (value is bool)
                rv = (bool)value;
            else if (value is bool?)
            {
                bool? tmp = (bool?)value;
                rv = tmp.HasValue ? tmp.Value : false;
            }
            return rv ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            return value is Visibility && ((Visibility)value) == Visibility.Visible;
        }
    }
}
