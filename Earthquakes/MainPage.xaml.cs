/*
 * Presents the three shared earthquake lists in a pivot and routes the user to the map, details,
 * settings and sharing. The constructor binds the page to App.Context and, on first start only,
 * asks whether location may be used and stores the answer. Each time the page is shown, the three
 * sorted views get a sort description from Context.SortBy and each list box's ItemsSource binding
 * is reapplied so the new order appears. Buttons refresh Context, navigate with the selected
 * pivot's list name, or hand off to phone tasks.
 */
using System;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;
using Earthquakes.BI;
using IsolatedStorage = Earthquakes.BI.IsolatedStorage;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace Earthquakes
{
    public partial class MainPage : PhoneApplicationPage
    {
        public MainPage()
        {
            InitializeComponent();

            DataContext = App.Context;

            // The flag reads as true when nothing is stored yet, so the location question appears
            // on first start; it is saved as false straight after.
            var isFirstStart = IsolatedStorage.ReadToIsolatedStorage("IsFirstStart", true);
            if (isFirstStart)
            {
                var messageBoxResult = MessageBox.Show("If this feature is used, the application determined over Microsoft's APIs the current location and the address. With this information, you'll be able to know the distance between you and the earthquake. It does not store location or address information. This function can always switched off in the settings.", "Allow access to my location?", MessageBoxButton.OKCancel);
                // Only OK allows location; Cancel leaves it off, and either way the question is
                // not asked again.
                App.Context.AllowAccessLocation = messageBoxResult == MessageBoxResult.OK;

                IsolatedStorage.SaveToIsolatedStorage("IsFirstStart", false);
            }
            txtApplicationTitle.Text = string.Format("Earthquakes {0}", GetCurrentVersion());

            GestureService.GetGestureListener(tbLink).Tap += GlTap;
        }

        private void SortCollection(CollectionViewSource collection)
        {
            if (collection != null)
            {
                // Clearing first keeps a single sort key; otherwise each visit would add one more
                // description.
                collection.SortDescriptions.Clear();

                // Date and magnitude put the newest or largest quakes first; distance puts the
                // nearest first.
                if (App.Context.SortBy == SortBy.Date)
                {
                    collection.SortDescriptions.Add(new SortDescription("Date", ListSortDirection.Descending));
                }
                if (App.Context.SortBy == SortBy.Magnitude)
                {
                    collection.SortDescriptions.Add(new SortDescription("Magnitude", ListSortDirection.Descending));
                }
                if (App.Context.SortBy == SortBy.Distance)
                {
                    collection.SortDescriptions.Add(new SortDescription("Distance", ListSortDirection.Ascending));
                }
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // sorting
            // Sorting runs on every visit so a change made on the settings page takes effect when
            // the user comes back.
            SortCollection(Resources["EarthquakesPastHourSorted"] as CollectionViewSource);
            SortCollection(Resources["EarthquakesPastDaySorted"] as CollectionViewSource);
            SortCollection(Resources["EarthquakesPast7DaysSorted"] as CollectionViewSource);

            // Clearing ItemsSource and setting the same binding again makes each list box re-read
            // its sorted view, so the order set above shows.
            var expression = pastHourListBox.GetBindingExpression(ItemsControl.ItemsSourceProperty);
            Binding binding = expression.ParentBinding;
            pastHourListBox.ItemsSource = null;
            pastHourListBox.SetBinding(ItemsControl.ItemsSourceProperty, binding);

            expression = pastDayListBox.GetBindingExpression(ItemsControl.ItemsSourceProperty);
            binding = expression.ParentBinding;
            pastDayListBox.ItemsSource = null;
            pastDayListBox.SetBinding(ItemsControl.ItemsSourceProperty, binding);

            expression = past7DaysListBox.GetBindingExpression(ItemsControl.ItemsSourceProperty);
            binding = expression.ParentBinding;
            past7DaysListBox.ItemsSource = null;
            past7DaysListBox.SetBinding(ItemsControl.ItemsSourceProperty, binding);
        }

        private void BtRefresh(object sender, EventArgs e)
        {
            // A refresh request is ignored while one is still loading.
            if (!App.Context.IsLoading)
                App.Context.Refresh();
        }

        private void BtDisplayMap(object sender, EventArgs e)
        {
            string qsCollection = null;

            // The pivot index chooses the list name that DisplayMap matches by string; any other
            // index does nothing.
            if (pivot.SelectedIndex == 0)
            {
                qsCollection = "EarthquakesPastHour";
            }
            else if (pivot.SelectedIndex == 1)
            {
                qsCollection = "EarthquakesPastDay";
            }
            else if (pivot.SelectedIndex == 2)
            {
                qsCollection = "EarthquakesPast7Days";
            }
            else
                return;

            // For index 1 this gives /DisplayMap.xaml?collection=EarthquakesPastDay.
            string fullUrl = string.Format("/DisplayMap.xaml?collection={0}", qsCollection);
            NavigationService.Navigate(new Uri(fullUrl, UriKind.Relative));
        }

        private void BtSettings(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/PageSettings.xaml", UriKind.Relative));
        }

        private void BtShare(object sender, EventArgs e)
        {
            var shareLinkTask = new ShareLinkTask
                                    {
                                        Title = "Earthquakes",
                                        Message = "I'm using the application Earthquakes for Windows Phone 7 to check the list of earthquakes around me, check it out!",
                                        LinkUri = new Uri("http://www.windowsphone.com/s?appid=YOUR_APP_ID", UriKind.Absolute)
                                    };
            shareLinkTask.Show();
        }

        private void GridTap(object sender, GestureEventArgs e)
        {
            // The tapped element's DataContext is the list item; taps on anything not bound to an
            // EarthquakeItem are ignored.
            var fe = sender as FrameworkElement;
            if (fe == null)
                return;

            var item = fe.DataContext as EarthquakeItem;
            if (item == null)
                return;

            // The details page gets its item from the shared Context, not from the URI.
            App.Context.SelectedEarthquakeItem = item;

            NavigationService.Navigate(new Uri("/MoreInfoPage.xaml", UriKind.Relative));
        }

        void GlTap(object sender, GestureEventArgs e)
        {
            var wbt = new WebBrowserTask {Uri = new Uri("http://www.appmaker.example", UriKind.Absolute)};
            wbt.Show();
        }

        #region Private methods

        private static string GetCurrentVersion()
        {
            // Get the current installed version for the current assembly
            var assemblyName = Assembly.GetExecutingAssembly().FullName;
            string strAssembly = assemblyName.Split('=')[1];
            string strVersion = strAssembly.Split(',')[0];
            var version = new Version(strVersion);

            // Display the major and minor versions
            return string.Format("v{0}.{1}", version.Major, version.Minor);
        }

        #endregion
    }
}
