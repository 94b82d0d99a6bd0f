using System;
using System.Linq;
using System.Device.Location;
using System.Net.NetworkInformation;

namespace Earthquakes.BI
{
    public static class Helpers
    {
        /// <summary>
        /// Calculating the distance from end to end
        /// This is the Haversine formula. It does not account for variations of
        /// the Earth's radius.
        /// </summary>
        public static double Between(this DistanceIn @in, GeoCoordinate from, GeoCoordinate to)
        {
            try
            {
                // Mean Earth radius in the chosen unit; anything other than Miles falls back to
                // kilometres.
                double radius = @in == DistanceIn.Miles ? 3960 : 6371;
                double lat = (to.Latitude - from.Latitude).ToRadian();
                double lon = (to.Longitude - from.Longitude).ToRadian();
                double a = Math.Sin(lat / 2) * Math.Sin(lat / 2) +
                            Math.Cos(from.Latitude.ToRadian()) * Math.Cos(to.Latitude.ToRadian()) *
                            Math.Sin(lon / 2) * Math.Sin(lon / 2);
                // Math.Min clamps rounding so Asin never gets a value above 1; antipodal points
                // give c = pi, about 12440 miles.
                double c = 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
                return radius * c;
            }
            catch (Exception)
            {
                // Null coordinates or other failures read as zero distance rather than throwing to
                // the caller.
                return 0;
            }
        }

        private static double ToRadian(this double val)
        {
            return (Math.PI / 180) * val;
        }
    }
}
