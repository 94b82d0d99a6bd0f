/*
 * A background task downloads a feed of the past hour's earthquakes and shows one toast for the
 * strongest quake near the user's last saved location. OnInvoke starts an asynchronous download,
 * and its completion handler parses the feed's items into EarthquakeItem objects. It then passes
 * them to EarthquakesAreLoaded, which reads the stored location, units and thresholds.
 * NotifyComplete is reached on each return path of that method, which ends the run. The id of the
 * last quake shown is saved between runs so the same quake is not shown twice.
 */
using System;
using System.Windows;
using Microsoft.Phone.Scheduler;
using System.Net;
using System.Device.Location;
using Earthquakes.BI;
using System.Xml.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using SharpGIS;
using System.Linq;
using Microsoft.Phone.Shell;
using System.Globalization;
using System.Collections.ObjectModel;

namespace Earthquakes.BackAgent
{
    public class ScheduledAgent : ScheduledTaskAgent
    {
        /// <summary>
        /// Static so the handler is added only once per process, even if the agent is constructed
        /// again.
        /// </summary>
        private static volatile bool _classInitialized;

        /// <remarks>
        /// ScheduledAgent constructor, initializes the UnhandledException handler
        /// </remarks>
        public ScheduledAgent()
        {
            if (!_classInitialized)
            {
                _classInitialized = true;

                // Subscribe to the managed exception handler
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    Application.Current.UnhandledException += ScheduledAgent_UnhandledException;
                });
            }
        }

        /// Code to execute on Unhandled Exceptions
        private void ScheduledAgent_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }

            // Marking the exception handled keeps the process from being torn down.
            e.Handled = true;
        }

        /// <summary>
        /// Agent that runs a scheduled task
        /// </summary>
        /// <param name="task">
        /// The invoked task
        /// </param>
        /// <remarks>
        /// This method is called when a periodic or resource intensive task is invoked
        /// </remarks>
        protected override void OnInvoke(ScheduledTask task)
        {
            var client = new GZipWebClient();
            // The handler is attached before the download starts, and it continues the work after
            // OnInvoke has returned.
            client.DownloadStringCompleted += ClientDownloadStringCompleted;
            client.DownloadStringAsync(new Uri("http://earthquake.usgs.gov/earthquakes/catalogs/eqs1hour-M0.xml"));
        }

        private void ClientDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var earthquakes = new ObservableCollection<EarthquakeItem>();

            if (e.Error == null)
            {
                // Turns prefixed names such as geo:lat into plain names like geolat, which the
                // lookups below match without namespaces.
                var s = e.Result.Replace("geo:", "geo");
                var descendants = Enumerable.Empty<XElement>();
                try
                {
                    var xml = XElement.Parse(s);

                    descendants = xml.Descendants("item");
                }
                catch (System.Xml.XmlException)
                {
                    // A body that is not XML, such as an error page, leaves the list empty.
                }

                foreach (var item in descendants)
                {
                    // An item with a missing element, which makes Value throw on null, or with an
                    // unparsable date or number is skipped alone.
                    try
                    {
                        var earthquake = new EarthquakeItem
                        {
                            Id = item.Element("guid").Value,
                            Title = item.Element("title").Value,
                            Description = item.Element("description").Value,
                            Date = DateTime.Parse(item.Element("pubDate").Value, new CultureInfo("en-US"))
                        };

                        // Parsing with en-US keeps the decimal point valid whatever culture the
                        // phone uses.
                        var latitude = double.Parse(item.Element("geolat").Value, new CultureInfo("en-US"));
                        var longitude = double.Parse(item.Element("geolong").Value, new CultureInfo("en-US"));

                        earthquake.GeoLocation = new GeoCoordinate(latitude, longitude);

                        earthquakes.Add(earthquake);
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            // Reached even on a download error, with an empty list, so NotifyComplete still runs.
            EarthquakesAreLoaded(earthquakes);
        }

        private void EarthquakesAreLoaded(IEnumerable<EarthquakeItem> collection)
        {
            var lastKnownLocation = IsolatedStorage.ReadToIsolatedStorage<GeoCoordinate>("LastKnownLocation", null);
            var lastKnownLocationDateTime = IsolatedStorage.ReadToIsolatedStorage<DateTime>("LastKnownLocationDateTime", DateTime.MinValue);
            var units = IsolatedStorage.ReadToIsolatedStorage<DistanceIn>("Units", default(DistanceIn));

            // A location older than 15 minutes counts as stale. If it was saved at 10:00 and the
            // run is at 10:20, then 10:15 is earlier than 10:20, so nothing is shown.
            if (lastKnownLocationDateTime == DateTime.MinValue || lastKnownLocationDateTime.AddMinutes(15) < DateTime.Now || lastKnownLocation == null)
            {
                NotifyComplete();
                return;
            }

            var maxDistancePush = IsolatedStorage.ReadToIsolatedStorage<int>("MaxDistancePush", 50);
            var minMagnitudePush = IsolatedStorage.ReadToIsolatedStorage<double>("MinMagnitudePush", 3d);

            // The query keeps quakes at or above the magnitude and within the distance in the
            // stored units, with the strongest first, so the next line picks the largest.
            var earthquakes = collection.Where(e => e.Magnitude >= minMagnitudePush && Helpers.Between(units, e.GeoLocation, lastKnownLocation) <= maxDistancePush).OrderByDescending(e => e.Magnitude);

            var lastEarthquakeId = IsolatedStorage.ReadToIsolatedStorage<string>("LastEarthquakeToasted", string.Empty);
            var earthquake = earthquakes.FirstOrDefault();

            // Only the most recently shown id is compared, which blocks repeats of that same quake
            // in later runs.
            if (earthquake != null && earthquake.Id != lastEarthquakeId)
            {
                var content = string.Format("{0} - {1}", earthquake.Magnitude, earthquake.Title);

                var toast = new ShellToast { Title = "Earthquake", Content = content };
                toast.Show();

                IsolatedStorage.SaveToIsolatedStorage("LastEarthquakeToasted", earthquake.Id);
            }

            NotifyComplete();
        }
    }
}
