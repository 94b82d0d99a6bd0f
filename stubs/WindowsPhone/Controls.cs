// Stand-in for the controls of Silverlight for Windows Phone, the phone's page, frame and pivot,
// and the toolkit's ToggleSwitch, ListPicker and GestureService. Nothing is drawn; the shell reads
// the controls' state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace System.Windows.Controls
{
    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();

        internal override void AddChild(object child)
        {
            Children.Add((UIElement)child);
            Adopt(child);
        }

        internal override IEnumerable<DependencyObject> LogicalChildren()
        {
            return Children;
        }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation
        {
            get { return Get("Orientation", Orientation.Vertical); }
            set { Set("Orientation", value); }
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text
        {
            get { return Get<string>("Text"); }
            set { Set("Text", value); }
        }

        public Media.Brush Foreground
        {
            get { return Get<Media.Brush>("Foreground"); }
            set { Set("Foreground", value); }
        }
    }

    public class TextBox : FrameworkElement
    {
        public string Text
        {
            get { return Get<string>("Text"); }
            // Setting Text raises no TextChanged here, unlike Silverlight's TextBox.
            set { Set("Text", value); }
        }
    }

    public class ContentControl : FrameworkElement
    {
        public object Content
        {
            get { return Get<object>("Content"); }
            set { Set("Content", value); }
        }

        internal override void AddChild(object child)
        {
            Content = child;
        }

        internal override IEnumerable<DependencyObject> LogicalChildren()
        {
            return Content is DependencyObject ? new[] { (DependencyObject)Content } : Enumerable.Empty<DependencyObject>();
        }
    }

    /// <summary>
    /// A check box state that raises Checked or Unchecked when it changes.
    /// </summary>
    public class ToggleButton : ContentControl
    {
        public bool? IsChecked
        {
            get { return Get<bool?>("IsChecked", false); }
            set
            {
                var was = IsChecked == true;
                Set("IsChecked", value);
                if (value == true && !was)
                {
                    OnChecked();
                }
                else if (value != true && was)
                {
                    // Going from checked to null raises Unchecked in this stub, where
                    // Silverlight's ToggleButton raises Indeterminate, an event this stub lacks.
                    Raise(Unchecked);
                }
            }
        }

        public event EventHandler<RoutedEventArgs> Checked;
        public event EventHandler<RoutedEventArgs> Unchecked;

        internal virtual void OnChecked()
        {
            Raise(Checked);
        }

        private void Raise(EventHandler<RoutedEventArgs> handler)
        {
            if (handler != null)
            {
                handler(this, new RoutedEventArgs());
            }
        }
    }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        /// <summary>
        /// The others of the group are unchecked, raising Unchecked, before Checked is raised.
        /// </summary>
        internal override void OnChecked()
        {
            // The group is every RadioButton below Root() with an equal GroupName, so all buttons
            // without one form a single group; Silverlight groups those by their shared parent.
            foreach (var other in Root().Descendants().OfType<RadioButton>().Where(r => r != this && r.GroupName == GroupName && r.IsChecked == true))
            {
                other.IsChecked = false;
            }
            base.OnChecked();
        }
    }

    public class ItemsControl : FrameworkElement
    {
        public static readonly DependencyProperty ItemsSourceProperty = new DependencyProperty("ItemsSource");

        public IEnumerable ItemsSource
        {
            get { return Get<IEnumerable>("ItemsSource"); }
            set { Set("ItemsSource", value); }
        }

        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();

        public DataTemplate ItemTemplate { get; set; }

        public string DisplayMemberPath { get; set; }

        internal override void AddChild(object child)
        {
            Items.Add(child);
            Adopt(child);
        }

        internal override IEnumerable<DependencyObject> LogicalChildren()
        {
            return Items.OfType<DependencyObject>();
        }

        internal IEnumerable<object> Shown
        {
            get { return ItemsSource != null ? ItemsSource.Cast<object>() : Items; }
        }

        /// <summary>
        /// The item's tree made from ItemTemplate, with the item as its DataContext.
        /// </summary>
        internal FrameworkElement Realize(object item)
        {
            if (ItemTemplate == null)
            {
                return null;
            }
            var root = (FrameworkElement)ItemTemplate.LoadContent();
            root.DataContext = item;
            Adopt(root);
            return root;
        }

        internal string TextOf(object item)
        {
            return DisplayMemberPath == null || item == null
                       ? Convert.ToString(item)
                       : Convert.ToString(item.GetType().GetProperty(DisplayMemberPath).GetValue(item));
        }
    }

    /// <summary>
    /// Empty here: Silverlight's ListBox adds SelectedItem, SelectedIndex and SelectionChanged.
    /// </summary>
    public class ListBox : ItemsControl
    {
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
    }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public class NavigationService
    {
        private readonly PhoneApplicationFrame _frame;

        internal NavigationService(PhoneApplicationFrame frame)
        {
            _frame = frame;
        }

        public bool CanGoBack
        {
            get { return _frame.CanGoBack; }
        }

        public bool Navigate(Uri source)
        {
            return _frame.Navigate(source);
        }

        public void GoBack()
        {
            _frame.GoBack();
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation
    {
        None = 0,
        Portrait = 1,
        Landscape = 2,
        PortraitUp = 5,
        PortraitDown = 9,
        LandscapeLeft = 18,
        LandscapeRight = 34
    }

    public class OrientationChangedEventArgs : EventArgs
    {
        internal OrientationChangedEventArgs(PageOrientation orientation)
        {
            Orientation = orientation;
        }

        public PageOrientation Orientation { get; private set; }
    }

    public class PhoneApplicationPage : ContentControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public PageOrientation Orientation { get; private set; } = PageOrientation.Portrait;
        public Shell.ApplicationBar ApplicationBar { get; set; }

        internal Uri Uri;

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        /// <summary>
        /// Any orientation is taken; the phone turns a page only to orientations its
        /// SupportedOrientations allows, a property this stub lacks.
        /// </summary>
        internal void Rotate(PageOrientation orientation)
        {
            Orientation = orientation;
            OnOrientationChanged(new OrientationChangedEventArgs(orientation));
        }
    }

    /// <summary>
    /// Navigates as the phone does, after the current work on the dispatcher: a page is made from
    /// the XAML resource that the URI names, and kept on the back stack while the user goes on.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<PhoneApplicationPage> _backStack = new Stack<PhoneApplicationPage>();

        public PhoneApplicationFrame()
        {
            Current = this;
        }

        internal static PhoneApplicationFrame Current;

        public event EventHandler<NavigationEventArgs> Navigated;
        /// <summary>
        /// Never raised here: when Make fails inside the queued work the exception goes on, where
        /// the phone's frame raises NavigationFailed.
        /// </summary>
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool CanGoBack
        {
            get { return _backStack.Count > 0; }
        }

        public bool Navigate(Uri source)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                var page = Make(source);
                var current = Content as PhoneApplicationPage;
                if (current != null)
                {
                    _backStack.Push(current);
                }
                Show(page);
            });
            return true;
        }

        public void GoBack()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => Show(_backStack.Pop()));
        }

        /// <summary>
        /// After the app was tombstoned the pages are made again from their URIs.
        /// </summary>
        internal void Rebuild()
        {
            var pages = _backStack.Reverse().Select(p => Make(p.Uri)).ToList();
            _backStack.Clear();
            pages.ForEach(_backStack.Push);
            Show(Make(((PhoneApplicationPage)Content).Uri));
        }

        private PhoneApplicationPage Make(Uri source)
        {
            var parts = source.OriginalString.Split('?');
            var assembly = Application.Current.GetType().Assembly;
            var type = System.Windows.Xaml.XamlLoader.ClassOf(System.Windows.Xaml.XamlLoader.Read(assembly, parts[0].TrimStart('/')), assembly);
            var page = (PhoneApplicationPage)Activator.CreateInstance(type);
            page.Uri = source;
            page.NavigationService = new NavigationService(this);
            page.NavigationContext = new NavigationContext();
            foreach (var pair in parts.Skip(1).SelectMany(q => q.Split('&')).Select(p => p.Split('=')))
            {
                page.NavigationContext.QueryString[pair[0]] = Uri.UnescapeDataString(pair[1]);
            }
            return page;
        }

        /// <summary>
        /// Only the incoming page hears of it; the leaving page gets no OnNavigatedFrom, which
        /// Silverlight's frame calls.
        /// </summary>
        private void Show(PhoneApplicationPage page)
        {
            Content = page;
            var args = new NavigationEventArgs(page.Uri);
            page.NavigatedTo(args);
            var handler = Navigated;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class Pivot : ItemsControl
    {
        public string Title { get; set; }
        /// <summary>
        /// A plain property: changing it raises no SelectionChanged, unlike the phone's Pivot.
        /// </summary>
        public int SelectedIndex { get; set; }
    }

    public class ToggleSwitch : ToggleButton
    {
        public object Header { get; set; }
    }

    public class ListPicker : ItemsControl
    {
        public object Header { get; set; }

        public object SelectedItem
        {
            get { return Get<object>("SelectedItem"); }
            // Setting it raises no SelectionChanged, unlike the toolkit's ListPicker.
            set { Set("SelectedItem", value); }
        }
    }

    public class GestureEventArgs : EventArgs
    {
    }

    public class GestureListener
    {
        public event EventHandler<GestureEventArgs> Tap;

        internal DependencyObject Element;

        internal void RaiseTap()
        {
            var handler = Tap;
            if (handler != null)
            {
                handler(Element, new GestureEventArgs());
            }
        }
    }

    public static class GestureService
    {
        public static GestureListener GetGestureListener(DependencyObject obj)
        {
            var listener = obj.Get<GestureListener>("GestureListener");
            if (listener == null)
            {
                SetGestureListener(obj, listener = new GestureListener());
            }
            return listener;
        }

        public static void SetGestureListener(DependencyObject obj, GestureListener value)
        {
            value.Element = obj;
            obj.Set("GestureListener", value);
        }
    }
}
