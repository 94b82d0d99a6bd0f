/*
 * Formats a bound value for display by using the binding's converter parameter as the composite
 * format string; converting back is refused with NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace Earthquakes.Converters
{
    public class StringFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.Format(parameter.ToString(), value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("StringFormatConverter");
        }
    }
}
