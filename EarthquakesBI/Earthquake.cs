/*
 * Models one earthquake entry and a named display brush. Setting Title splits a leading magnitude
 * off titles shaped like "M 4.5, Place", keeping only the place text. Date is held just before the
 * current time. Distance is computed on each read from the settings that IsolatedStorage holds:
 * the saved last known location, its timestamp and the unit. It is passed to Helpers.Between, and
 * the result is 0 whenever location access is off or no recent fix exists.
 */
using System;
using System.Device.Location;
using System.Globalization;
using System.Linq;

using System.Windows.Media;

namespace Earthquakes.BI
{
    public class EarthquakeItem
    {
        private string _title;
        private DateTime _date;

        public string Id { get; set; }
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (_title != value)
                {
                    // For "M 4.5, Somewhere": start is 2, and end is 5 + 2 = 7. The title becomes
                    // "Somewhere", and Substring(2, 3) gives "4.5". The en-US culture makes '.'
                    // the decimal separator whatever the device culture is.
                    if (value.Contains("M ") && value.Contains(", "))
                    {
                        int start = value.IndexOf("M ") + 2;
                        int end = value.IndexOf(", ") + 2;

                        _title = value.Substring(end);

                        string magnitude = value.Substring(start, end - start - 2);

                        Magnitude = double.Parse(magnitude, new CultureInfo("en-US"));
                    }
                    else
                    {
                        _title = value;
                    }
                }
            }
        }
        public DateTime Date 
        {
            get
            {
                if (_date >= DateTime.Now)
                {
                    return DateTime.Now.AddMinutes(-1);
                }
                return _date;
            }
            set
            {
                // A value at or after now is stored as one minute before now, so no entry shows a
                // future time.
                _date = value >= DateTime.Now ? DateTime.Now.AddMinutes(-1) : value;
            }
        }
        public double Magnitude { get; private set; }
        public string Description { get; set; }
        public GeoCoordinate GeoLocation { get; set; }
        public string Depth { get; set; }

        public double Distance
        {
            get
            {
                double distance = 0;

                bool allowAccessLocation = IsolatedStorage.ReadToIsolatedStorage("AllowAccessLocation", false);

                if (allowAccessLocation)
                {
                    GeoCoordinate lastKnownLocation = IsolatedStorage.ReadToIsolatedStorage<GeoCoordinate>("LastKnownLocation", null);
                    DateTime lastKnownLocationDateTime = IsolatedStorage.ReadToIsolatedStorage("LastKnownLocationDateTime", DateTime.MinValue);
                    DistanceIn units = IsolatedStorage.ReadToIsolatedStorage("Units", DistanceIn.Miles);

                    // A fix that is missing, never timestamped or older than 15 minutes yields 0
                    // rather than a stale distance.
                    if (lastKnownLocationDateTime == DateTime.MinValue ||
                        lastKnownLocationDateTime.AddMinutes(15) < DateTime.Now ||
                        lastKnownLocation == null)
                    {
                        return distance;
                    }

                    try
                    {
                        // Any failure here leaves distance at 0.
                        distance = Helpers.Between(units, GeoLocation, lastKnownLocation);
                    }
                    catch (Exception) { }
                }

                return distance;
            }
        }

        public EarthquakeItem()
        {
            Magnitude = 0;
        }
    }

    public class DisplayColor
    {
        public string Name { get; set; }
        public Brush Brush { get; set; }
    }
}
