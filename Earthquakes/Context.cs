/*
 * Holds the app's shared state: the three earthquake lists, the user settings and the magnitude
 * colours. Each setting's setter writes it through to isolated storage, and the constructor reads
 * it back. The constructor restores settings through those setters, so a restored true for
 * AllowAccessLocation or ActivateNotifications also starts the location watcher or schedules the
 * background agent. It then builds the colour palette, asks for a position and starts a refresh.
 * Refresh launches three asynchronous feed downloads that each replace one list; a round number
 * and a completion counter tie their callbacks to the latest refresh and switch IsLoading off once
 * all three of that round report.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Device.Location;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using Earthquakes.BI;
using IsolatedStorage = Earthquakes.BI.IsolatedStorage;
using Microsoft.Phone.Controls.Maps.Platform;
using Microsoft.Phone.Scheduler;
using SharpGIS;

namespace Earthquakes
{
    /// <summary>
    /// Other classes reach the instance through App.Context, as the converters and MoreInfoPage do,
    /// and bind to the properties that raise PropertyChanged.
    /// </summary>
    public class Context : INotifyPropertyChanged
    {
        #region Fields & Properties

        /// <summary>
        /// Find, Add and Remove all look the agent up by this name, and StartPeriodicAgent adds
        /// none while one with this name is found.
        /// </summary>
        private const string PeriodicTaskName = "Push Notification Earthquakes";

        // Available colors to display the magnitudes
        public ObservableCollection<DisplayColor> DisplayColors { get; private set; }

        // Last 1 hours list of earthquakes
        public ObservableCollection<EarthquakeItem> EarthquakesPastHour { get; private set; }
        // Last 1 day list of earthquakes
        public ObservableCollection<EarthquakeItem> EarthquakesPastDay { get; private set; }
        // Last 7 days list of earthquakes
        public ObservableCollection<EarthquakeItem> EarthquakesPast7Days { get; private set; }

        private bool _isLowMemoryDevice; 
        /// <summary>
        /// The field is only a cache: the getter reloads it from application settings whenever the
        /// key exists, and the setter writes only to the settings, so the field catches up on the
        /// next read.
        /// </summary>
        public bool IsLowMemoryDevice
        {
            get
            {
                if (IsolatedStorageSettings.ApplicationSettings.Contains("IsLowMemoryDevice"))
                    _isLowMemoryDevice = (bool)IsolatedStorageSettings.ApplicationSettings["IsLowMemoryDevice"];
                return _isLowMemoryDevice;
            }
            set
            {
                // Compared with the cached field, which holds the value from the last read, or
                // false if the getter has not run yet.
                if (value != _isLowMemoryDevice)
                    IsolatedStorageSettings.ApplicationSettings["IsLowMemoryDevice"] = value;
            }
        }

        // Color display for EarthquakeMagnitude superior or equal to 7
        private DisplayColor _colorGreaterThan7;
        /// <summary>
        /// The setter stores only the colour's Name; LoadColors later turns that name back into a
        /// DisplayColor from DisplayColors through GetColor. The other four colour properties
        /// follow the same pattern, each under its own key.
        /// </summary>
        public DisplayColor ColorGreaterThan7
        {
            get
            {
                return _colorGreaterThan7;
            }
            set
            {
                if (_colorGreaterThan7 != value)
                {
                    _colorGreaterThan7 = value;
                    IsolatedStorage.SaveToIsolatedStorage("ColorGreaterThan7", value.Name);
                    NotifyPropertyChanged("ColorGreaterThan7");
                }
            }
        }

        // Color display for EarthquakeMagnitude superior or equal to 6
        private DisplayColor _colorGreaterThan6;
        public DisplayColor ColorGreaterThan6
        {
            get
            {
                return _colorGreaterThan6;
            }
            set
            {
                if (_colorGreaterThan6 != value)
                {
                    _colorGreaterThan6 = value;
                    IsolatedStorage.SaveToIsolatedStorage("ColorGreaterThan6", value.Name);
                    NotifyPropertyChanged("ColorGreaterThan6");
                }
            }
        }

        // Color display for EarthquakeMagnitude superior or equal to 4
        private DisplayColor _colorGreaterThan4;
        public DisplayColor ColorGreaterThan4
        {
            get
            {
                return _colorGreaterThan4;
            }
            set
            {
                if (_colorGreaterThan4 != value)
                {
                    _colorGreaterThan4 = value;
                    IsolatedStorage.SaveToIsolatedStorage("ColorGreaterThan4", value.Name);
                    NotifyPropertyChanged("ColorGreaterThan4");
                }
            }
        }

        // Color display for EarthquakeMagnitude superior or equal to 2
        private DisplayColor _colorGreaterThan2;
        public DisplayColor ColorGreaterThan2
        {
            get
            {
                return _colorGreaterThan2;
            }
            set
            {
                if (_colorGreaterThan2 != value)
                {
                    _colorGreaterThan2 = value;
                    IsolatedStorage.SaveToIsolatedStorage("ColorGreaterThan2", value.Name);
                    NotifyPropertyChanged("ColorGreaterThan2");
                }
            }
        }

        // Color display for EarthquakeMagnitude lower than 2
        private DisplayColor _colorLowerThan2;
        public DisplayColor ColorLowerThan2
        {
            get
            {
                return _colorLowerThan2;
            }
            set
            {
                if (_colorLowerThan2 != value)
                {
                    _colorLowerThan2 = value;
                    IsolatedStorage.SaveToIsolatedStorage("ColorLowerThan2", value.Name);
                    NotifyPropertyChanged("ColorLowerThan2");
                }
            }
        }

        private GeoCoordinate _currentLocation;
        /// <summary>
        /// Set only from PositionChanged; each change saves the coordinate together with the local
        /// time of the save and notifies bindings.
        /// </summary>
        public GeoCoordinate CurrentLocation
        {
            get
            {
                return _currentLocation;
            }
            private set
            {
                if (_currentLocation != value)
                {
                    _currentLocation = value;
                    IsolatedStorage.SaveToIsolatedStorage("LastKnownLocation", value);
                    IsolatedStorage.SaveToIsolatedStorage("LastKnownLocationDateTime", DateTime.Now);
                    NotifyPropertyChanged("CurrentLocation");
                }
            }
        }

        private EarthquakeItem _selectedEarthquakeItem;
        /// <summary>
        /// Selected item to display in MoreInfoPage page
        /// </summary>
        public EarthquakeItem SelectedEarthquakeItem
        {
            get
            {
                return _selectedEarthquakeItem;
            }
            // Persisted so the constructor can restore the last selected item; no PropertyChanged
            // is raised, so readers such as MoreInfoPage take the value when they build their
            // view.
            set
            {
                if (_selectedEarthquakeItem != value)
                {
                    IsolatedStorage.SaveToIsolatedStorage("SelectedEarthquakeItem", value);
                    _selectedEarthquakeItem = value;
                }
            }
        }

        private bool _allowAccessLocation;
        public bool AllowAccessLocation
        {
            get
            {
                return _allowAccessLocation;
            }
            set
            {
                if (_allowAccessLocation != value)
                {
                    IsolatedStorage.SaveToIsolatedStorage("AllowAccessLocation", value);
                    _allowAccessLocation = value;
                    NotifyPropertyChanged("AllowAccessLocation");
                    // Runs after the field is updated so GetLocation sees the new value: switching
                    // on creates or restarts the watcher, switching off makes GetLocation do
                    // nothing.
                    GetLocation();
                }
            }
        }

        private bool _activateNotifications;
        /// <summary>
        /// Gets or sets if the Push notifications for close earthquakes will be set
        /// </summary>
        public bool ActivateNotifications
        {
            get
            {
                return _activateNotifications;
            }
            set
            {
                if (_activateNotifications != value)
                {
                    IsolatedStorage.SaveToIsolatedStorage("ActivateNotifications", value);
                    _activateNotifications = value;
                    NotifyPropertyChanged("ActivateNotifications");
                    // StartPeriodicAgent returns early when the agent is already scheduled, so
                    // restoring true at start-up adds no second task.
                    if (value)
                        StartPeriodicAgent();
                    else
                        RemoveAgent();
                }
            }
        }

        private int _maxDistancePush;
        public int MaxDistancePush
        {
            get
            {
                return _maxDistancePush;
            }
            set
            {
                if (_maxDistancePush != value)
                {
                    IsolatedStorage.SaveToIsolatedStorage("MaxDistancePush", value);
                    _maxDistancePush = value;
                }
            }
        }

        private double _minMagnitudePush;
        public double MinMagnitudePush
        {
            get
            {
                return _minMagnitudePush;
            }
            set
            {
                if (_minMagnitudePush != value)
                {
                    IsolatedStorage.SaveToIsolatedStorage("MinMagnitudePush", value);
                    _minMagnitudePush = value;
                }
            }
        }

        /// <summary>
        /// Schedules the background agent unless one with the same name already exists; an add that
        /// fails is reported in a message box rather than thrown, so the ActivateNotifications
        /// setter still completes.
        /// </summary>
        private void StartPeriodicAgent()
        {
            // Find the existing PeriodicTask.
            var task = ScheduledActionService.Find(PeriodicTaskName) as PeriodicTask;
            if (task != null)
                return;

            // Only reached when Find returned nothing, so Add is never tried for a name that is
            // already scheduled.
            task = new PeriodicTask(PeriodicTaskName);
            task.Description = "Gets if a new close earthquake happens.";
            try
            {
                ScheduledActionService.Add(task);
            }
            catch (InvalidOperationException exception)
            {
                // A task disabled by the user gets its own message; any other failure shows the
                // exception's.
                if (exception.Message.Contains("BNS Error: The action is disabled"))
                {
                    MessageBox.Show("Background agents for this application have been disabled by the user.");
                }
                else
                {
                    MessageBox.Show("The background agent could not be added: " + exception.Message);
                }
            }
        }

        /// <summary>
        /// Any exception from Remove, for instance when no task of this name is scheduled, is
        /// swallowed, so turning notifications off shows no error.
        /// </summary>
        private void RemoveAgent()
        {
            try
            {
                ScheduledActionService.Remove(PeriodicTaskName);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Read by DistanceConverter both for the calculation and for the printed unit name; set
        /// without notification, so displayed distances change only when they are converted again.
        /// </summary>
        private DistanceIn _units;
        /// <summary>
        /// Gets or sets the distance unit to display
        /// </summary>
        public DistanceIn Units
        {
            get
            {
                return _units;
            }
            set
            {
                if (_units != value)
                {
                    IsolatedStorage.SaveToIsolatedStorage("Units", value);
                    _units = value;
                }
            }
        }

        private SortBy _sortBy;
        /// <summary>
        /// Gets or sets the way earthquakes items are displayed
        /// </summary>
        public SortBy SortBy
        {
            get
            {
                return _sortBy;
            }
            set
            {
                if (_sortBy != value)
                {
                    IsolatedStorage.SaveToIsolatedStorage("SortBy", value);
                    _sortBy = value;
                }
            }
        }

        private ShareVia _shareVia;
        /// <summary>
        /// Gets or sets the way earthquakes items are shared
        /// </summary>
        public ShareVia ShareVia
        {
            get
            {
                return _shareVia;
            }
            set
            {
                if (_shareVia != value)
                {
                    IsolatedStorage.SaveToIsolatedStorage("ShareVia", value);
                    _shareVia = value;
                }
            }
        }

        private bool _isLoading;
        /// <summary>
        /// Gets or sets if all data are fully loaded
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            // Only Refresh sets it true and only LoadingChange sets it false, after the third
            // completion of the current round.
            private set
            {
                if (value != _isLoading)
                {
                    _isLoading = value;
                    NotifyPropertyChanged("IsLoading");
                }
            }
        }

        #endregion

        /// <summary>
        /// The collections are created first because Refresh, called last, fills them
        /// asynchronously and the completion handlers use them.
        /// </summary>
        public Context()
        {
            EarthquakesPastHour = new ObservableCollection<EarthquakeItem>();
            EarthquakesPastDay = new ObservableCollection<EarthquakeItem>();
            EarthquakesPast7Days = new ObservableCollection<EarthquakeItem>();
            // Going through the setters writes each restored value that differs from the field's
            // default straight back to storage. If this comes back true, its setter already calls
            // GetLocation; the later GetLocation call only restarts the same watcher, and the
            // handler stays attached once.
            AllowAccessLocation = IsolatedStorage.ReadToIsolatedStorage("AllowAccessLocation", false);
            // A restored true calls StartPeriodicAgent here; a restored false matches the field's
            // default, so the setter does nothing and RemoveAgent is not called.
            ActivateNotifications = IsolatedStorage.ReadToIsolatedStorage("ActivateNotifications", false);
            MaxDistancePush = IsolatedStorage.ReadToIsolatedStorage("MaxDistancePush", 50);
            MinMagnitudePush = IsolatedStorage.ReadToIsolatedStorage("MinMagnitudePush", 3d);
            Units = IsolatedStorage.ReadToIsolatedStorage("Units", DistanceIn.Kilometers);
            SortBy = IsolatedStorage.ReadToIsolatedStorage("SortBy", SortBy.Magnitude);
            ShareVia = IsolatedStorage.ReadToIsolatedStorage("ShareVia", ShareVia.Sms);
            SelectedEarthquakeItem = IsolatedStorage.ReadToIsolatedStorage("SelectedEarthquakeItem", new EarthquakeItem());
            // Must run before MagnitudeToColorConverter reads the colour properties, since those
            // stay null until LoadColors assigns them.
            LoadColors();
            GetLocation();
            Refresh();
        }

        /// <summary>
        /// Fills the palette in a fixed order, then restores each magnitude band's colour by its
        /// saved name, passing a per-band default name to the read.
        /// </summary>
        private void LoadColors()
        {
            DisplayColors = new ObservableCollection<DisplayColor>();
            DisplayColors.Add(new DisplayColor() {Name = "White", Brush = new SolidColorBrush(Colors.White)});
            DisplayColors.Add(new DisplayColor() {Name = "Red", Brush = new SolidColorBrush(Colors.Red)});
            DisplayColors.Add(new DisplayColor() {Name = "Blue", Brush = new SolidColorBrush(Colors.Blue)});
            // The entry named Mango uses the Orange system colour; ColorGreaterThan6 defaults to
            // this name.
            DisplayColors.Add(new DisplayColor() {Name = "Mango", Brush = new SolidColorBrush(Colors.Orange)});
            DisplayColors.Add(new DisplayColor() {Name = "Brown", Brush = new SolidColorBrush(Colors.Brown)});
            DisplayColors.Add(new DisplayColor() {Name = "Cyan", Brush = new SolidColorBrush(Colors.Cyan)});
            DisplayColors.Add(new DisplayColor() {Name = "DarkGray", Brush = new SolidColorBrush(Colors.DarkGray)});
            DisplayColors.Add(new DisplayColor() {Name = "Gray", Brush = new SolidColorBrush(Colors.Gray)});
            DisplayColors.Add(new DisplayColor() {Name = "Green", Brush = new SolidColorBrush(Colors.Green)});
            DisplayColors.Add(new DisplayColor() {Name = "LightGray", Brush = new SolidColorBrush(Colors.LightGray)});
            DisplayColors.Add(new DisplayColor() {Name = "Magenta", Brush = new SolidColorBrush(Colors.Magenta)});
            DisplayColors.Add(new DisplayColor() {Name = "Purple", Brush = new SolidColorBrush(Colors.Purple)});
            DisplayColors.Add(new DisplayColor() {Name = "Yellow", Brush = new SolidColorBrush(Colors.Yellow)});
            
            // A stored name with no match makes GetColor return null; because the field is still
            // null, the setter sees no change and the property stays null.
            ColorGreaterThan7 = GetColor(IsolatedStorage.ReadToIsolatedStorage<string>("ColorGreaterThan7", "Red"));
            ColorGreaterThan6 = GetColor(IsolatedStorage.ReadToIsolatedStorage<string>("ColorGreaterThan6", "Mango"));
            ColorGreaterThan4 = GetColor(IsolatedStorage.ReadToIsolatedStorage<string>("ColorGreaterThan4", "Green"));
            ColorGreaterThan2 = GetColor(IsolatedStorage.ReadToIsolatedStorage<string>("ColorGreaterThan2", "Blue"));
            ColorLowerThan2 = GetColor(IsolatedStorage.ReadToIsolatedStorage<string>("ColorLowerThan2", "Purple"));
        }

        /// <summary>
        /// Matches by exact, case-sensitive Name and returns the first hit, or null when nothing
        /// matches; DisplayColors must already be built.
        /// </summary>
        private DisplayColor GetColor(string name)
        {
            return DisplayColors.FirstOrDefault(c => c.Name == name);
        }

        /// <summary>
        /// Asks location service, if possible, to get location
        /// </summary>
        private void GetLocation()
        {
            // While location access is off this does nothing; the watcher is created on the first
            // call and reused on later ones.
            if (AllowAccessLocation)
            {
                if (_gcw == null)
                    _gcw = new GeoCoordinateWatcher();
                // Started before the handler is attached; PositionChanged stops it again once a
                // position arrives.
                _gcw.Start();
                // Removed first, so the watcher holds the handler once however often this runs.
                _gcw.PositionChanged -= PositionChanged;
                _gcw.PositionChanged += PositionChanged;
            }
        }

        /// <summary>
        /// Copies the watcher's current position into CurrentLocation, which saves it and notifies
        /// bindings, then stops the watcher. Tracking therefore ends after the first reported
        /// change until GetLocation runs again.
        /// </summary>
        private void PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            CurrentLocation = _gcw.Position.Location;
            if (_gcw != null)
                _gcw.Stop();
        }

        private GeoCoordinateWatcher _gcw;

        /// <summary>
        /// Refresh the lists of earthquakes
        /// </summary>
        public void Refresh()
        {
            // IsLoading goes true before any download starts. Resetting the counter and bumping
            // the round keep callbacks of an unfinished earlier refresh from being counted. For
            // example, if round 1 has counted one download when Refresh runs again, round 2 starts
            // from 0 and only its own three downloads bring the count to 3.
            IsLoading = true;
            _nbLoading = 0;
            _refreshRound++;
            // Each feed fills a different list, and LoadingChange waits for exactly three
            // completions, one per call here.
            Load("http://earthquake.usgs.gov/earthquakes/catalogs/eqs1hour-M0.xml", EarthquakesPastHour);
            Load("http://earthquake.usgs.gov/earthquakes/catalogs/eqs1day-M0.xml", EarthquakesPastDay);
            Load("http://earthquake.usgs.gov/earthquakes/catalogs/eqs7day-M2.5.xml", EarthquakesPast7Days);
        }

        private int _nbLoading = 0;
        private int _refreshRound;
        /// <summary>
        /// Downloads one feed asynchronously with a fresh GZipWebClient and rebuilds the given list
        /// in the completion handler. The list is passed as the user state of DownloadStringAsync
        /// and comes back as e.UserState, so the handler needs no other reference to it.
        /// </summary>
        private void Load(string url, ObservableCollection<EarthquakeItem> collection)
        {
            // Captured when the download starts and compared with the live _refreshRound on
            // completion.
            var round = _refreshRound;
            var wc = new GZipWebClient();
            wc.DownloadStringCompleted += (sender, e) =>
            {
                var collec = e.UserState as ObservableCollection<EarthquakeItem>;
                if (e.Error == null && collec != null)
                {
                    // Removing the colons turns prefixed names such as geo:lat and dc:subject into
                    // plain names like geolat and dcsubject, so the lookups below can match them
                    // by simple strings without XNamespace values.
                    var result = e.Result.Replace("geo:", "geo");
                    result = result.Replace("dc:", "dc");
                    try
                    {
                        XElement el = XElement.Parse(result);
                        // Cleared only once the body parses, so an error page keeps the list.
                        collec.Clear();
                        // Descendants finds item elements at any depth under the root, so each
                        // entry is found wherever it is nested.
                        foreach (var item in el.Descendants("item"))
                        {
                            try
                            {
                                // A missing guid, title, description or pubDate makes Element
                                // return null and .Value throw, and a pubDate that does not parse
                                // throws too; the inner catch then drops only that entry.
                                var eq = new EarthquakeItem()
                                {
                                    Id = item.Element("guid").Value,
                                    Title = item.Element("title").Value,
                                    Description = item.Element("description").Value,
                                    Date =
                                        DateTime.Parse(item.Element("pubDate").Value,
                                                       new System.Globalization.CultureInfo("en-US")),
                                };
                                // The en-US culture fixes the decimal point, so a value like 37.5
                                // parses the same whatever the phone's regional settings.
                                double lat = double.Parse(item.Element("geolat").Value,
                                                   new System.Globalization.CultureInfo("en-US"));
                                double lon = double.Parse(item.Element("geolong").Value,
                                                   new System.Globalization.CultureInfo("en-US"));
                                eq.GeoLocation = new Location()
                                                     {
                                                         Latitude = lat,
                                                         Longitude = lon
                                                     };

                                // Depth is taken from the first dcsubject whose text contains "
                                // km"; when none does, Depth is not set here.
                                foreach (var subject in item.Elements("dcsubject"))
                                {
                                    if (subject.Value.Contains(" km"))
                                    {
                                        eq.Depth = subject.Value;
                                        break;
                                    }
                                }

                                collec.Add(eq);
                            }
                            catch
                            {
                                // nothing to do, skip the entry
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // Counted whatever the outcome, so a failed download still lets IsLoading return
                // to false; a download of an earlier Refresh is not counted.
                if (round != _refreshRound)
                    return;
                // A stale download still replaces its list's contents above; only its count is
                // dropped by the round check.
                _nbLoading++;
                LoadingChange();
            };

            wc.DownloadStringAsync(new Uri(url), collection);
        }

        /// <summary>
        /// Clears IsLoading when the third completion of the current round arrives: counts 1 and 2
        /// do nothing, and 3 clears the flag and resets the counter for the next refresh.
        /// </summary>
        private void LoadingChange()
        {
            if (_nbLoading == 3)
            {
                // Everything loaded
                IsLoading = false;
                _nbLoading = 0;
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
