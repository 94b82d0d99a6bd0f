// Stand-in for the rest of the phone: brushes, the screen capture and picture library, the
// application service and bar, toasts, the other apps (tasks), scheduled agents, device
// properties, the location service, the Bing map control and the app's isolated settings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using SkiaSharp;

namespace System.Windows.Media
{
    /// <summary>
    /// Each class keeps the public shape of its phone counterpart but acts on the desktop. Output
    /// goes through PhoneConsole, and the shell drives lifecycle events, the device position and
    /// scheduled actions through internal members. Settings persist to the .NET isolated store.
    /// </summary>
    public struct Color
    {
        public byte A, R, G, B;

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }

        internal static Color FromUInt(uint argb)
        {
            return new Color { A = (byte)(argb >> 24), R = (byte)(argb >> 16), G = (byte)(argb >> 8), B = (byte)argb };
        }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromUInt(0xFF000000); } }
        public static Color Blue { get { return Color.FromUInt(0xFF0000FF); } }
        public static Color Brown { get { return Color.FromUInt(0xFFA52A2A); } }
        public static Color Cyan { get { return Color.FromUInt(0xFF00FFFF); } }
        public static Color DarkGray { get { return Color.FromUInt(0xFFA9A9A9); } }
        public static Color Gray { get { return Color.FromUInt(0xFF808080); } }
        public static Color Green { get { return Color.FromUInt(0xFF008000); } }
        public static Color LightGray { get { return Color.FromUInt(0xFFD3D3D3); } }
        public static Color Magenta { get { return Color.FromUInt(0xFFFF00FF); } }
        public static Color Orange { get { return Color.FromUInt(0xFFFFA500); } }
        public static Color Purple { get { return Color.FromUInt(0xFF800080); } }
        public static Color Red { get { return Color.FromUInt(0xFFFF0000); } }
        public static Color White { get { return Color.FromUInt(0xFFFFFFFF); } }
        public static Color Yellow { get { return Color.FromUInt(0xFFFFFF00); } }
    }

    public class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }

        public override string ToString()
        {
            return Color.ToString();
        }
    }

    public class Transform
    {
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// No renderer runs here: an element's capture is a blank image of the phone screen's size.
    /// </summary>
    public class WriteableBitmap
    {
        public WriteableBitmap(UIElement element, Transform transform)
        {
            PixelWidth = 480;
            PixelHeight = 800;
        }

        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }
    }

    public static class Extensions
    {
        /// <summary>
        /// Writes a white JPEG of the target size and ignores the bitmap and the orientation,
        /// whereas the real extension encodes the bitmap's pixels.
        /// </summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using (var image = new SKBitmap(targetWidth, targetHeight))
            {
                image.Erase(SKColors.White);
                image.Encode(targetStream, SKEncodedImageFormat.Jpeg, quality);
            }
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    /// <summary>
    /// The phone's picture library: a folder, PHONE_PICTURES or Pictures under the local data folder.
    /// </summary>
    public class MediaLibrary : IDisposable
    {
        internal static string Folder
        {
            get
            {
                return Environment.GetEnvironmentVariable("PHONE_PICTURES") ??
                       Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Phone", "Pictures");
            }
        }

        /// <summary>
        /// Returns nothing here, where the XNA library returns the saved Picture. A second picture
        /// under the same name replaces the first file.
        /// </summary>
        public void SavePicture(string name, Stream source)
        {
            Directory.CreateDirectory(Folder);
            var path = Path.Combine(Folder, name);
            using (var file = File.Create(path))
            {
                source.CopyTo(file);
            }
            PhoneConsole.Out.WriteLine("[picture library] saved " + path);
        }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void Launch()
        {
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        internal void Switch()
        {
            Deactivated?.Invoke(this, new DeactivatedEventArgs());
            Activated?.Invoke(this, new ActivatedEventArgs());
        }

        internal void Close()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
        }
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }

        public event EventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public class ApplicationBar : DependencyObject
    {
        public IList Buttons { get; } = new List<ApplicationBarIconButton>();
        public IList MenuItems { get; } = new List<ApplicationBarMenuItem>();

        internal override void AddChild(object child)
        {
            Buttons.Add(child);
        }
    }

    public class ShellToast
    {
        public string Title { get; set; }
        public string Content { get; set; }

        public void Show()
        {
            PhoneConsole.Out.WriteLine("[toast] {0}: {1}", Title, Content);
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    /// <summary>
    /// The phone's other apps are not here: a task prints what it would open them with.
    /// </summary>
    public abstract class PhoneTask
    {
        public void Show()
        {
            var fields = GetType().GetProperties().Select(p => string.Format("  {0}: {1}", p.Name, p.GetValue(this)));
            PhoneConsole.Out.WriteLine("[{0}]\n{1}", GetType().Name, string.Join("\n", fields));
        }
    }

    public class ShareLinkTask : PhoneTask
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public Uri LinkUri { get; set; }
    }

    public class WebBrowserTask : PhoneTask
    {
        public Uri Uri { get; set; }
    }

    public class SmsComposeTask : PhoneTask
    {
        public string To { get; set; }
        public string Body { get; set; }
    }

    public class EmailComposeTask : PhoneTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }
}

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public string Description { get; set; }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name) : base(name)
        {
        }
    }

    public class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// The phone's list of scheduled actions, kept while the shell runs.
    /// </summary>
    public static class ScheduledActionService
    {
        internal static readonly List<ScheduledAction> Actions = new List<ScheduledAction>();

        public static ScheduledAction Find(string name)
        {
            return Actions.FirstOrDefault(a => a.Name == name);
        }

        public static void Add(ScheduledAction action)
        {
            if (Find(action.Name) != null)
            {
                throw new InvalidOperationException("BNS Error: The action is already scheduled");
            }
            Actions.Add(action);
        }

        public static void Remove(string name)
        {
            if (Find(name) == null)
            {
                throw new InvalidOperationException("BNS Error: The action does not exist");
            }
            Actions.Remove(Find(name));
        }
    }

    public abstract class ScheduledTaskAgent
    {
        internal bool Completed;

        protected abstract void OnInvoke(ScheduledTask task);

        protected void NotifyComplete()
        {
            Completed = true;
        }

        internal void Invoke(ScheduledTask task)
        {
            OnInvoke(task);
        }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        /// <summary>
        /// ApplicationWorkingSetLimit in bytes comes from PHONE_WORKING_SET_LIMIT; unset, it is
        /// missing, as on older phones.
        /// </summary>
        public static object GetValue(string propertyName)
        {
            // Any other name also throws in this stub, while the real class answers names such as
            // DeviceManufacturer, DeviceName and DeviceTotalMemory.
            var value = propertyName == "ApplicationWorkingSetLimit" ? Environment.GetEnvironmentVariable("PHONE_WORKING_SET_LIMIT") : null;
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentOutOfRangeException(propertyName);
            }
            return long.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}

namespace System.Device.Location
{
    public class GeoCoordinate
    {
        public GeoCoordinate()
        {
        }

        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>
        /// No range is checked in this stub. The real GeoCoordinate throws
        /// ArgumentOutOfRangeException for a latitude outside -90 to 90 or a longitude outside -180
        /// to 180.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:F4}, {1:F4}", Latitude, Longitude);
        }
    }

    public class GeoPosition<T>
    {
        public T Location { get; internal set; }
    }

    /// <summary>
    /// Carries no Position in this stub, unlike the real event arguments, so a handler has to read
    /// the watcher's Position instead.
    /// </summary>
    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
    }

    /// <summary>
    /// The device's position is what the shell's location command set; a started watcher raises
    /// PositionChanged on the dispatcher when it is set, and at Start when it already is.
    /// </summary>
    public class GeoCoordinateWatcher
    {
        private static readonly List<GeoCoordinateWatcher> Started = new List<GeoCoordinateWatcher>();
        private static GeoPosition<GeoCoordinate> _device;

        public GeoPosition<GeoCoordinate> Position
        {
            get { return _device ?? new GeoPosition<GeoCoordinate>(); }
        }

        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;

        public void Start()
        {
            if (!Started.Contains(this))
            {
                Started.Add(this);
            }
            if (_device != null)
            {
                Raise();
            }
        }

        public void Stop()
        {
            Started.Remove(this);
        }

        internal static void Reset()
        {
            Started.Clear();
            _device = null;
        }

        internal static void SetDevicePosition(double latitude, double longitude)
        {
            _device = new GeoPosition<GeoCoordinate> { Location = new GeoCoordinate(latitude, longitude) };
            Started.ToList().ForEach(w => w.Raise());
        }

        private void Raise()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (Started.Contains(this))
                {
                    PositionChanged?.Invoke(this, new GeoPositionChangedEventArgs<GeoCoordinate>());
                }
            });
        }
    }
}

namespace Microsoft.Phone.Controls.Maps.Platform
{
    public class Location : System.Device.Location.GeoCoordinate
    {
    }
}

namespace Microsoft.Phone.Controls.Maps
{
    public abstract class MapMode
    {
    }

    public class RoadMode : MapMode
    {
    }

    public class AerialMode : MapMode
    {
        public bool ShouldDisplayLabels { get; set; }
    }

    /// <summary>
    /// Draws nothing: it keeps its mode, centre, zoom level and children.
    /// </summary>
    public class Map : Panel
    {
        public MapMode Mode { get; set; } = new RoadMode();
        public System.Device.Location.GeoCoordinate Center { get; set; }
        public double ZoomLevel { get; set; } = 1;

        /// <summary>
        /// This stub never raises LoadingError, unlike the real control, which raises it when the
        /// map fails to load.
        /// </summary>
        public event EventHandler LoadingError;

        public void SetView(System.Device.Location.GeoCoordinate center, double zoomLevel)
        {
            Center = center;
            ZoomLevel = zoomLevel;
        }
    }

    public class MapItemsControl : ItemsControl
    {
    }

    public class Pushpin : ContentControl
    {
        public System.Device.Location.GeoCoordinate Location
        {
            get { return Get<System.Device.Location.GeoCoordinate>("Location"); }
            set { Set("Location", value); }
        }
    }
}

namespace Microsoft.Advertising.Mobile.UI
{
    /// <summary>
    /// MainPage imports this namespace and uses nothing of it.
    /// </summary>
    public class AdControl
    {
    }
}

namespace Microsoft.Devices
{
    /// <summary>
    /// MainPage imports this namespace and uses nothing of it.
    /// </summary>
    public class VibrateController
    {
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// The app's settings, kept in the app's .NET isolated store. Values are written as XML: simple
    /// values as text, objects as their properties, each with its type, so they round-trip.
    /// </summary>
    public class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings _applicationSettings;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return _applicationSettings ?? (_applicationSettings = Load()); }
        }

        public object this[string key]
        {
            get { return _values[key]; }
            set { _values[key] = value; }
        }

        public bool Contains(string key)
        {
            return _values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            _values.Add(key, value);
        }

        public void Clear()
        {
            _values.Clear();
        }

        /// <summary>
        /// Nothing is written until Save is called, whereas the phone also saves application
        /// settings when the app closes. This XML format stands in for the real class's
        /// data-contract serialization.
        /// </summary>
        public void Save()
        {
            var root = new XElement("Settings", _values.Select(p => Write(new XElement("Setting", new XAttribute("Key", p.Key)), p.Value)));
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.CreateFile(FileName))
            {
                root.Save(stream);
            }
        }

        private static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(FileName))
                {
                    using (var stream = store.OpenFile(FileName, FileMode.Open))
                    {
                        foreach (var setting in XElement.Load(stream).Elements())
                        {
                            settings._values[(string)setting.Attribute("Key")] = Read(setting);
                        }
                    }
                }
            }
            return settings;
        }

        private static bool IsSimple(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime);
        }

        private static IEnumerable<PropertyInfo> Stored(Type type)
        {
            return type.GetProperties().Where(p => p.GetSetMethod(true) != null && p.GetIndexParameters().Length == 0);
        }

        private static XElement Write(XElement element, object value)
        {
            if (value == null)
            {
                return element;
            }
            var type = value.GetType();
            element.Add(new XAttribute("Type", type.FullName + ", " + type.Assembly.GetName().Name));
            if (value is DateTime)
            {
                element.Value = ((DateTime)value).ToString("o");
            }
            else if (IsSimple(type))
            {
                element.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            else
            {
                element.Add(Stored(type).Select(p => Write(new XElement(p.Name), p.GetValue(value))));
            }
            return element;
        }

        private static object Read(XElement element)
        {
            var name = (string)element.Attribute("Type");
            if (name == null)
            {
                return null;
            }
            var type = Type.GetType(name, true);
            if (type == typeof(DateTime))
            {
                return DateTime.Parse(element.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, element.Value);
            }
            if (IsSimple(type))
            {
                return Convert.ChangeType(element.Value, type, CultureInfo.InvariantCulture);
            }
            // A stored object needs a parameterless constructor here, which may be private. The
            // real class's data-contract serialization calls no constructor.
            var value = Activator.CreateInstance(type, true);
            foreach (var property in Stored(type))
            {
                var child = element.Element(property.Name);
                if (child != null)
                {
                    property.SetValue(value, Read(child));
                }
            }
            return value;
        }
    }
}
