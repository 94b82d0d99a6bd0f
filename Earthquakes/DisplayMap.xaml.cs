/*
 * Shows one of the shared earthquake lists on a map and steps through it one quake at a time. On
 * navigation the query string picks which App.Context list feeds both the map items and an
 * enumerator. The enumerator's current item sets the title and the map view, and the next button
 * advances it, wrapping to the start. Orientation changes rearrange the information panel, a map
 * loading error sends the user back, and a tap on the link opens the settings page.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System;
using Microsoft.Phone.Controls.Maps;
using Earthquakes.BI;

namespace Earthquakes
{
    public partial class DisplayMap : PhoneApplicationPage
    {
        /// <summary>
        /// Kept so the orientation handler can reach the named panel; it is assigned once in the
        /// constructor.
        /// </summary>
        private readonly StackPanel _panelInformation;

        /// <summary>
        /// Cursor over the chosen list; OnNavigatedTo creates it and moves it onto the first item,
        /// so Current is valid by the time bt_Center and bt_Next read it.
        /// </summary>
        public IEnumerator<EarthquakeItem> EarthquakesItems { get; set; }

        // Constructor
        public DisplayMap()
        {
            InitializeComponent();

            DataContext = this;

            // Only the information panel binds to the shared Context; the rest of the page binds
            // to the page itself.
            panelInformation.DataContext = App.Context;
            _panelInformation = panelInformation;

            if (map != null)
            {
                // Attached once per page, not on each navigation to it, so a loading error shows
                // one message box.
                map.LoadingError += (sender, e) =>
                                        {
                                            MessageBox.Show("An error happened. Are you connected to Internet?",
                                                            "An error happened", MessageBoxButton.OK);
                                            // Any exception from going back is ignored, leaving
                                            // the user on the map after the message.
                                            try
                                            {
                                                if (NavigationService.CanGoBack)
                                                {
                                                    NavigationService.GoBack();
                                                }
                                            }
                                            catch (Exception)
                                            {

                                            }
                                        };
            }

            GestureService.GetGestureListener(tbLink).Tap += GlTap;
        }

        void GlTap(object sender, GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/PageSettings.xaml", UriKind.Relative));
        }

        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            base.OnOrientationChanged(e);

            // Every landscape variant lays the panel out as a left-aligned row; portrait stacks it
            // vertically on the right.
            if (Orientation == PageOrientation.Landscape || Orientation == PageOrientation.LandscapeLeft || Orientation == PageOrientation.LandscapeRight)
            {
                _panelInformation.HorizontalAlignment = HorizontalAlignment.Left;
                _panelInformation.Orientation = System.Windows.Controls.Orientation.Horizontal;
            }
            else
            {
                _panelInformation.HorizontalAlignment = HorizontalAlignment.Right;
                _panelInformation.Orientation = System.Windows.Controls.Orientation.Vertical;
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs arg)
        {
            base.OnNavigatedTo(arg);

            string qsCollection;
            // Without a collection key there is nothing to show, so the user is sent to the main
            // page.
            if (!NavigationContext.QueryString.TryGetValue("collection", out qsCollection))
            {
                NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                return;
            }

            var hasFirst = false;
            // These names must match exactly the strings MainPage.BtDisplayMap builds; each branch
            // binds the map and takes a fresh enumerator moved onto the first item.
            if (qsCollection == "EarthquakesPastHour")
            {
                mapItemsControl.ItemsSource = App.Context.EarthquakesPastHour;
                EarthquakesItems = App.Context.EarthquakesPastHour.GetEnumerator();
                hasFirst = EarthquakesItems.MoveNext();
            }
            else if (qsCollection == "EarthquakesPastDay")
            {
                mapItemsControl.ItemsSource = App.Context.EarthquakesPastDay;
                EarthquakesItems = App.Context.EarthquakesPastDay.GetEnumerator();
                hasFirst = EarthquakesItems.MoveNext();
            }
            else if (qsCollection == "EarthquakesPast7Days")
            {
                mapItemsControl.ItemsSource = App.Context.EarthquakesPast7Days;
                EarthquakesItems = App.Context.EarthquakesPast7Days.GetEnumerator();
                hasFirst = EarthquakesItems.MoveNext();
            }

            // An empty list, or a collection name other than the three that MainPage sends, has no
            // first quake; Current is not read here, as an empty list's enumerator throws on it.
            if (!hasFirst)
            {
                NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                return;
            }

            // Passing nulls is fine because bt_Center reads neither argument.
            bt_Center(null, null);
        }

        private void bt_SwitchToAerial(object sender, EventArgs e)
        {
            map.Mode = new AerialMode {ShouldDisplayLabels = true};
        }

        private void bt_SwitchToRoad(object sender, EventArgs e)
        {
            map.Mode = new RoadMode();
        }

        private void bt_Center(object sender, EventArgs e)
        {
            tbTitle.Text = EarthquakesItems.Current.Title;
            // Zoom level 10 centres the map closely on the current quake.
            map.SetView(EarthquakesItems.Current.GeoLocation, 10.0);
        }

        private void bt_Next(object sender, EventArgs e)
        {
            // At the end of the list, Reset and MoveNext wrap back to the first quake: with three
            // quakes, starting on the first, presses show the second, the third, then the first
            // again.
            if (!EarthquakesItems.MoveNext())
            {
                EarthquakesItems.Reset();
                EarthquakesItems.MoveNext();
            }
            bt_Center(sender, e);
        }
    }
}
