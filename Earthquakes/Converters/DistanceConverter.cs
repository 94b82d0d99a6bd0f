/*
 * Formats the distance from the device's current location to a bound GeoCoordinate, using
 * App.Context for the unit and the location; it returns an empty string when location access is
 * off or the value is not a GeoCoordinate.
 */
using System;
using System.Device.Location;
using System.Globalization;
using System.Windows.Data;
using Earthquakes.BI;

namespace Earthquakes.Converters
{
    public class DistanceConverter : IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (!App.Context.AllowAccessLocation)
                return string.Empty;
            if (!(value is GeoCoordinate))
                return string.Empty;

            var loc = value as GeoCoordinate;
            var distance = Helpers.Between(App.Context.Units, loc, App.Context.CurrentLocation);
            // The parameter is the format string: {0} receives the distance and {1} the
            // lower-cased unit name, so "{0:0.0} {1}" with 12.34 gives "12.3 kilometers".
            return string.Format(parameter.ToString(), distance, App.Context.Units.ToString().ToLower());
        }

        public object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("DistanceConverter");
        }
    }
}
