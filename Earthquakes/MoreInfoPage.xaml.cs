/*
 * Shows the selected earthquake from App.Context on a map, with buttons to switch the map mode,
 * zoom and share. The item is read from App.Context.SelectedEarthquakeItem when the page is built,
 * as its data context, and again on each navigation to it, as the single map item and the map's
 * centre. Sharing first saves a screenshot of the page into the picture library, then opens an SMS
 * or e-mail composer according to the ShareVia setting.
 */
using System;
using System.Collections.ObjectModel;
using System.Device.Location;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Earthquakes.BI;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media;

namespace Earthquakes
{
    public partial class MoreInfoPage : PhoneApplicationPage
    {
        public MoreInfoPage()
        {
            InitializeComponent();

            // map data
            DataContext = App.Context.SelectedEarthquakeItem;

            // Use aerial mode by default
            map.Mode = new AerialMode();
        }

        protected override void OnNavigatedTo(NavigationEventArgs arg)
        {
            base.OnNavigatedTo(arg);

            // A new one-element collection is built on each navigation, so the map item follows
            // the item selected now rather than the one read when the page was constructed.
            mapItemsControl.ItemsSource = new ObservableCollection<EarthquakeItem>() {App.Context.SelectedEarthquakeItem};
            // Centres on the quake at zoom level 10, which frames the area around it as the map
            // page does.
            map.SetView(App.Context.SelectedEarthquakeItem.GeoLocation, 10d);
        }

        private void BtSwitchToAerial(object sender, EventArgs e)
        {
            // Unlike the constructor's default AerialMode, this one sets ShouldDisplayLabels to
            // true explicitly.
            map.Mode = new AerialMode {ShouldDisplayLabels = true};
        }

        private void BtSwitchToRoad(object sender, EventArgs e)
        {
            map.Mode = new RoadMode();
        }

        /// <summary>
        /// BtZoomMore and BtZoomLess move the zoom one level from its current value per press; for
        /// example, the 10 set on navigation becomes 11 or 9.
        /// </summary>
        private void BtZoomMore(object sender, EventArgs e)
        {
            map.ZoomLevel += 1;
        }

        private void BtZoomLess(object sender, EventArgs e)
        {
            map.ZoomLevel -= 1;
        }

        /// <summary>
        /// The screenshot is taken before the composer opens, so it captures this page.
        /// CreateCapture's message box shows before the composer, and a ShareVia value other than
        /// Sms or Email produces only the screenshot.
        /// </summary>
        private void BtShare(object sender, EventArgs e)
        {
            CreateCapture();
            if (App.Context.ShareVia == ShareVia.Sms)
            {
                // The SMS puts magnitude, title and description on one line; the e-mail below
                // splits them over labelled lines and uses magnitude and title as the subject.
                var sms = new SmsComposeTask()
                              {
                                  Body =
                                      string.Format("Earthquake. Did you feel it? Magnitude {0} - {1} - {2}",
                                                    App.Context.SelectedEarthquakeItem.Magnitude,
                                                    App.Context.SelectedEarthquakeItem.Title,
                                                    App.Context.SelectedEarthquakeItem.Description)
                              };
                sms.Show();
            }
            else if (App.Context.ShareVia == ShareVia.Email)
            {
                var email = new EmailComposeTask()
                                {
                                    Subject =
                                        string.Format("Earthquake Magnitude {0} - {1}",
                                                      App.Context.SelectedEarthquakeItem.Magnitude,
                                                      App.Context.SelectedEarthquakeItem.Title),
                                    Body =
                                        string.Format(
                                            "Earthquake. Did you feel it?\nMagnitude {0}\nWhere: {1}\nDescription: {2}\n\nI'm using the application Earthquakes for Windows Phone 7, to check the list of earthquakes around me, check it out! http://www.windowsphone.com/s?appid=YOUR_APP_ID",
                                            App.Context.SelectedEarthquakeItem.Magnitude,
                                            App.Context.SelectedEarthquakeItem.Title,
                                            App.Context.SelectedEarthquakeItem.Description)
                                };
                email.Show();
            }
        }

        #region Capturing the screen

        /// <summary>
        /// Renders the whole page into a bitmap and writes it as a JPEG to a fixed temporary file
        /// in isolated storage. It then copies that file into the phone's picture library as
        /// earthquakes.jpg and tells the user. Any exception ends the capture silently, so sharing
        /// continues without a picture.
        /// </summary>
        private void CreateCapture()
        {
            try
            {
                var bitmap = new WriteableBitmap(this /* whole ui */, null);

                IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();
                // The previous capture's file is deleted, so the new JPEG is written into a fresh
                // file.
                if (iso.FileExists("TempJPEG.jpg"))
                {
                    iso.DeleteFile("TempJPEG.jpg");
                }

                using (IsolatedStorageFileStream fileStream = iso.CreateFile("TempJPEG.jpg"))
                {
                    // Written at the bitmap's own pixel size with orientation 0 and quality 100,
                    // the top of the 0–100 quality scale.
                    bitmap.SaveJpeg(fileStream, bitmap.PixelWidth, bitmap.PixelHeight, 0, 100);
                }

                // The file is closed and reopened for reading, so the library reads the finished
                // JPEG from its start; both streams are closed even when saving fails.
                using (IsolatedStorageFileStream fileStream = iso.OpenFile("TempJPEG.jpg", FileMode.Open, FileAccess.Read))
                using (MediaLibrary library = new MediaLibrary())
                {
                    library.SavePicture("earthquakes.jpg", fileStream);
                }

                MessageBox.Show("Have a look at the picture library to share this screen to your friends.", "Share the picture", MessageBoxButton.OK);
            }
            catch
            {
            }
        }
        #endregion
    }
}
