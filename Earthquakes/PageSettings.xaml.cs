/*
 * Edits the user's options held in the shared App.Context: units, sort order, share channel,
 * location access and notifications. The constructor binds to Context, drops the notifications tab
 * on low-memory devices, wires the change handlers, then sets the radio buttons from Context
 * through Init. Sorting by distance and turning on notifications both depend on location access:
 * the handlers ask to enable it and roll back the choice if refused, and a Context listener falls
 * back to date order and turns notifications off when access is withdrawn.
 */
using System;
using System.Windows;
using Earthquakes.BI;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace Earthquakes
{
    public partial class PageSettings : PhoneApplicationPage
    {
        public PageSettings()
        {
            InitializeComponent();

            DataContext = App.Context;

            // IsLowMemoryDevice comes from the launch-time working-set check in App.
            if (App.Context.IsLowMemoryDevice)
            {
                // remove the notification tab
                pivot.Items.Remove(pivotItemNotifications);
            }

            // Runs for every Context property change; only AllowAccessLocation becoming false
            // triggers the fallbacks.
            App.Context.PropertyChanged += (sender, e) =>
                                               {
                                                   if (e.PropertyName == "AllowAccessLocation")
                                                   {
                                                       if (!App.Context.AllowAccessLocation)
                                                       {
                                                           if (App.Context.SortBy == SortBy.Distance)
                                                               App.Context.SortBy = SortBy.Date;

                                                           App.Context.ActivateNotifications = false;
                                                       }
                                                   }
                                               };
            // activate/deactivate notifications form server
            tsActivateNotifications.Checked += TsActivateNotificationsCheckedChanged;
            // Both events go to one handler, which reads the new state from Context rather than
            // from the switch.
            tsActivateNotifications.Unchecked += TsActivateNotificationsCheckedChanged;

            // Changing the selection raises Unchecked on the old button and Checked on the new
            // one; the handler looks at all three buttons, so either event yields the same SortBy.
            rbSortDate.Checked += RadioButtonSortCheckedChanged;
            rbSortDate.Unchecked += RadioButtonSortCheckedChanged;
            rbSortMagnitude.Checked += RadioButtonSortCheckedChanged;
            rbSortMagnitude.Unchecked += RadioButtonSortCheckedChanged;
            rbSortDistance.Checked += RadioButtonSortCheckedChanged;
            rbSortDistance.Unchecked += RadioButtonSortCheckedChanged;

            // Init runs after the handlers are attached, so setting the sort buttons here also
            // raises RadioButtonSortCheckedChanged.
            Init();

            GestureService.GetGestureListener(tbLinkMsPolicy).Tap += GlTap;
        }

        void GlTap(object sender, GestureEventArgs e)
        {
            var wbt = new WebBrowserTask
            {
                Uri = new Uri("http://www.microsoft.com/windowsphone/en-us/privacy.aspx", UriKind.Absolute)
            };
            wbt.Show();
        }

        private void Init()
        {
            // units
            rbMiles.IsChecked = App.Context.Units == DistanceIn.Miles;
            rbKilometers.IsChecked = App.Context.Units == DistanceIn.Kilometers;

            // sorted by
            rbSortDate.IsChecked = App.Context.SortBy == SortBy.Date;
            rbSortMagnitude.IsChecked = App.Context.SortBy == SortBy.Magnitude;
            rbSortDistance.IsChecked = App.Context.SortBy == SortBy.Distance;

            // share via...
            rbShareSms.IsChecked = App.Context.ShareVia == ShareVia.Sms;
            rbShareEmail.IsChecked = App.Context.ShareVia == ShareVia.Email;
        }

        void TsActivateNotificationsCheckedChanged(object sender, RoutedEventArgs e)
        {
            // Only notifications switched on without location access need the question; OK grants
            // access, Cancel switches notifications back off.
            if (App.Context.ActivateNotifications && !App.Context.AllowAccessLocation)
            {
                var messageBoxResult = MessageBox.Show("You must allow to access to my location to be able the push notifications. Would you like to activate it now?", "Allow access to my location?", MessageBoxButton.OKCancel);
                if (messageBoxResult == MessageBoxResult.OK)
                {
                    App.Context.AllowAccessLocation = true;
                }
                else
                {
                    App.Context.ActivateNotifications = false;
                }
            }
        }

        private void RadioButtonUnitCheckedChanged(object sender, RoutedEventArgs e)
        {
            // A null IsChecked counts as unchecked, so anything but a checked Miles button selects
            // Kilometers.
            if (rbMiles.IsChecked.HasValue && rbMiles.IsChecked.Value)
            {
                App.Context.Units = DistanceIn.Miles;
            }
            else
            {
                App.Context.Units = DistanceIn.Kilometers;
            }
        }

        private void RadioButtonSortCheckedChanged(object sender, RoutedEventArgs e)
        {
            // If neither date nor magnitude is checked, distance is the choice, and that needs
            // location access.
            if (rbSortDate.IsChecked.HasValue && rbSortDate.IsChecked.Value)
            {
                App.Context.SortBy = SortBy.Date;
            }
            else if (rbSortMagnitude.IsChecked.HasValue && rbSortMagnitude.IsChecked.Value)
            {
                App.Context.SortBy = SortBy.Magnitude;
            }
            else
            {
                if (!App.Context.AllowAccessLocation)
                {
                    var messageBoxResult = MessageBox.Show("You must allow to access to my location to be able to sort by distance. Would you like to activate it now?", "Allow access to my location?", MessageBoxButton.OKCancel);
                    if (messageBoxResult == MessageBoxResult.OK)
                    {
                        App.Context.AllowAccessLocation = true;
                    }
                    else
                    {
                        // On refusal Init re-checks the buttons from the unchanged SortBy, putting
                        // the selection back where it was.
                        Init();
                        return;
                    }
                }
                App.Context.SortBy = SortBy.Distance;
            }
        }

        private void RadioButtonShareCheckedChanged(object sender, RoutedEventArgs e)
        {
            // With neither button checked, ShareVia keeps its previous value.
            if (rbShareSms.IsChecked.HasValue && rbShareSms.IsChecked.Value)
            {
                App.Context.ShareVia = ShareVia.Sms;
            }
            else if (rbShareEmail.IsChecked.HasValue && rbShareEmail.IsChecked.Value)
            {
                App.Context.ShareVia = ShareVia.Email;
            }
        }
    }
}
