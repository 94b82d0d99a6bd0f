// Stand-in for Silverlight for Windows Phone's System.Windows: elements whose properties are pulled
// through their bindings when read, the application, the UI thread's dispatcher and the message box.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Data;
using System.Windows.Interop;

namespace System.Windows
{
    /// <summary>
    /// Keeps the names of Silverlight's element, application and dispatcher classes but works
    /// without a render tree. Properties live in per-object dictionaries keyed by name, the
    /// dispatcher runs its queue only when the shell calls Settle, and message boxes read their
    /// answer from the shell.
    /// </summary>
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }

    public class DependencyProperty
    {
        internal DependencyProperty(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }
    }

    /// <summary>
    /// Keeps local values and bindings by property name; a bound property is its binding evaluated
    /// when it is read.
    /// </summary>
    public class DependencyObject
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly Dictionary<string, Binding> _bindings = new Dictionary<string, Binding>();

        internal DependencyObject Parent;
        internal string XName;
        internal Dictionary<string, object> Names;

        internal T Get<T>(string name, T fallback = default(T))
        {
            object value;
            Binding binding;
            if (_bindings.TryGetValue(name, out binding))
            {
                // A bound value is evaluated on every read rather than pushed when the source
                // changes. A read therefore sees the source's current value with no change
                // notification, unlike Silverlight.
                value = binding.Evaluate(this, name, typeof(T));
            }
            else if (!_values.TryGetValue(name, out value))
            {
                return fallback;
            }
            if (value is T)
            {
                return (T)value;
            }
            if (value == null)
            {
                return fallback;
            }
            if (typeof(T) == typeof(string))
            {
                return (T)(object)Convert.ToString(value, Binding.Culture);
            }
            return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), Binding.Culture);
        }

        /// <summary>
        /// A TwoWay binding takes the value to its source; any other binding is replaced.
        /// </summary>
        internal void Set(string name, object value)
        {
            Binding binding;
            if (_bindings.TryGetValue(name, out binding) && binding.Mode == BindingMode.TwoWay)
            {
                binding.Write(this, name, value);
                return;
            }
            _bindings.Remove(name);
            _values[name] = value;
            Adopt(value);
        }

        internal bool Has(string name)
        {
            return _values.ContainsKey(name) || _bindings.ContainsKey(name);
        }

        internal void SetBinding(string name, Binding binding)
        {
            _values.Remove(name);
            _bindings[name] = binding;
        }

        internal Binding GetBinding(string name)
        {
            Binding binding;
            return _bindings.TryGetValue(name, out binding) ? binding : null;
        }

        internal void Adopt(object child)
        {
            var element = child as DependencyObject;
            if (element != null)
            {
                element.Parent = this;
            }
        }

        /// <summary>
        /// The DataContext that this object's bindings see: its own, else its parent's.
        /// </summary>
        internal object FindDataContext()
        {
            for (var o = this; o != null; o = o.Parent)
            {
                if (o.Has("DataContext"))
                {
                    return o.Get<object>("DataContext");
                }
            }
            return null;
        }

        internal virtual void AddChild(object child)
        {
            throw new InvalidOperationException(GetType().Name + " takes no content");
        }

        internal virtual IEnumerable<DependencyObject> LogicalChildren()
        {
            return Enumerable.Empty<DependencyObject>();
        }

        internal IEnumerable<DependencyObject> Descendants()
        {
            return LogicalChildren().SelectMany(c => new[] { c }.Concat(c.Descendants()));
        }

        internal DependencyObject Root()
        {
            var o = this;
            while (o.Parent != null)
            {
                o = o.Parent;
            }
            return o;
        }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility
        {
            get { return Get("Visibility", Visibility.Visible); }
            set { Set("Visibility", value); }
        }
    }

    public class FrameworkElement : UIElement
    {
        public Dictionary<object, object> Resources { get; } = new Dictionary<object, object>();

        public object DataContext
        {
            get { return FindDataContext(); }
            set { Set("DataContext", value); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return Get("HorizontalAlignment", HorizontalAlignment.Stretch); }
            set { Set("HorizontalAlignment", value); }
        }

        public object FindName(string name)
        {
            object found = null;
            for (DependencyObject o = this; o != null && found == null; o = o.Parent)
            {
                if (o.Names != null)
                {
                    o.Names.TryGetValue(name, out found);
                }
            }
            return found;
        }

        public void SetBinding(DependencyProperty property, Binding binding)
        {
            SetBinding(property.Name, binding);
        }

        public BindingExpression GetBindingExpression(DependencyProperty property)
        {
            var binding = GetBinding(property.Name);
            return binding == null ? null : new BindingExpression { ParentBinding = binding };
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            Host = new SilverlightHost();
        }

        public static Application Current { get; private set; }

        public SilverlightHost Host { get; private set; }

        public Dictionary<object, object> Resources { get; } = new Dictionary<object, object>();

        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public UIElement RootVisual { get; set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Xaml.XamlLoader.LoadComponent(component, resourceLocator);
        }

        /// <summary>
        /// Hands an exception that the app's code did not catch to its handlers; false when none
        /// handled it, and the phone then ends the app.
        /// </summary>
        internal bool Report(Exception exception)
        {
            var args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = exception };
            var handler = UnhandledException;
            if (handler != null)
            {
                handler(this, args);
            }
            return args.Handled;
        }
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();

        public Dispatcher Dispatcher { get; internal set; } = new Dispatcher();
    }

    /// <summary>
    /// The UI thread's queue. It is that thread's SynchronizationContext, so WebClient completions
    /// come back to it, and it counts the asynchronous operations still outstanding.
    /// </summary>
    public class Dispatcher : SynchronizationContext
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private int _outstanding;

        /// <summary>
        /// Returns nothing, where Silverlight returns a DispatcherOperation. The action runs only
        /// when Settle drains the queue, not on a running UI thread.
        /// </summary>
        public void BeginInvoke(Action action)
        {
            _queue.Add(action);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _queue.Add(() => d(state));
        }

        public override void OperationStarted()
        {
            Interlocked.Increment(ref _outstanding);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref _outstanding);
        }

        /// <summary>
        /// Runs queued work on the calling thread until nothing is queued or outstanding, or until
        /// done says so; an operation that never completes is given up after a minute.
        /// </summary>
        internal void Settle(Func<bool> done = null)
        {
            SetSynchronizationContext(this);
            Action action;
            while (done == null || !done())
            {
                if (!_queue.TryTake(out action) &&
                    (_outstanding <= 0 || !_queue.TryTake(out action, TimeSpan.FromMinutes(1))))
                {
                    return;
                }
                action();
            }
        }
    }

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel
    }

    /// <summary>
    /// The phone's input and output: the shell sets them; message boxes, tasks and toasts use them.
    /// </summary>
    internal static class PhoneConsole
    {
        internal static TextReader In = Console.In;
        internal static TextWriter Out = Console.Out;
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        /// <summary>
        /// Prints the box and waits for the user's answer, ok or cancel, from the shell.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            PhoneConsole.Out.WriteLine("[message box] {0}\n  {1}\n  ({2})", caption, messageBoxText,
                                       button == MessageBoxButton.OK ? "ok" : "ok / cancel");
            string answer;
            while ((answer = PhoneConsole.In.ReadLine()) != null)
            {
                answer = answer.Trim();
                PhoneConsole.Out.WriteLine("> " + answer);
                if (answer == "ok")
                {
                    return MessageBoxResult.OK;
                }
                if (answer == "cancel")
                {
                    return button == MessageBoxButton.OK ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                }
                PhoneConsole.Out.WriteLine("A message box is open: answer ok or cancel.");
            }
            return MessageBoxResult.Cancel;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        /// <summary>
        /// Setting this shows nothing in this stub, whereas on the phone it overlays frame-rate
        /// counters.
        /// </summary>
        public bool EnableFrameRateCounter { get; set; }
    }
}
