/*
 * Picks a brush for a magnitude from the five colour settings in App.Context. It tests the bands
 * from the highest down, so the first threshold reached wins; a value that is not a double gets a
 * black brush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Earthquakes.Converters
{
    public class MagnitudeToColorConverter : IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                var magnitude = (double) value;
                // Each band includes its lower bound: 6.0 and 6.9 use ColorGreaterThan6, 7.0 uses
                // ColorGreaterThan7, and 1.99 falls through to ColorLowerThan2.
                if (magnitude >= 7)
                    return App.Context.ColorGreaterThan7.Brush;
                else if (magnitude >= 6)
                    return App.Context.ColorGreaterThan6.Brush;
                else if (magnitude >=4)
                    return App.Context.ColorGreaterThan4.Brush;
                else if (magnitude >= 2)
                    return App.Context.ColorGreaterThan2.Brush;
                else
                    return App.Context.ColorLowerThan2.Brush;
            }
            
            return new SolidColorBrush(Colors.Black);
        }

        public object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("MagnitudeToColorConverter");
        }
    }
}
