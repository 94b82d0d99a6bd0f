/*
 * Covers the details page, sharing a quake, the map page, and the main page's share and link
 * tasks. Each test seeds the feed, launches with the location prompt cancelled, and reads what the
 * phone prints after each command.
 */
using System;
using System.IO;
using Xunit;

namespace Earthquakes.Tests
{
    public class PageTests : PhoneTest
    {
        [Fact]
        public void TappedQuakeShowsItsDetailsAndMap()
        {
            Quakes("a, 10, 4.7, 37.92, -122.31, 8.1, Berkeley", "b, 20, 2.0, 1, 1, 5, Elsewhere");
            Start("cancel");

            // Magnitude order puts Berkeley at 4.7 first in the hour list, so item 1 opens its
            // details; the map starts at zoom 10, and zooming in and out steps it by one.
            var details = Do("tap pastHourListBox 1");

            Assert.Contains("--- MoreInfoPage ---\nBerkeley\nMagnitude 4.7\n", details);
            Assert.Contains("Depth 8.10 km", details);
            Assert.Contains("map: Aerial, centre 37.9200, -122.3100, zoom 10\n  pin 4.7 at 37.9200, -122.3100\n", details);
            Assert.Contains("map: Aerial, centre 37.9200, -122.3100, zoom 11", Do("tap zoom in"));
            Assert.Contains("map: Road,", Do("tap road"));
            Assert.Contains("zoom 10", Do("tap zoom out"));
        }

        [Fact]
        public void SharedQuakeIsSavedAsAPictureThenSentBySmsOrEmail()
        {
            var pictures = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // Pictures go to a fresh folder named by a new GUID, so an earlier run's
            // earthquakes.jpg cannot satisfy the check.
            Environment.SetEnvironmentVariable("PHONE_PICTURES", pictures);
            Quakes("a, 10, 4.7, 37.92, -122.31, 8.1, Berkeley");
            // After the launch prompt is cancelled, the two ok answers are left for message boxes
            // shown later, such as Share the picture.
            Start("cancel", "ok", "ok");

            Do("tap pastHourListBox 1");
            var sms = Do("tap share");
            Do("back");
            Do("tap settings");
            Do("tap rbShareEmail");
            Do("back");
            Do("tap pastHourListBox 1");
            var email = Do("tap share");

            Assert.Contains("Share the picture", sms);
            Assert.Contains("[SmsComposeTask]\n  To: \n  Body: Earthquake. Did you feel it? Magnitude 4.7 - Berkeley - ", sms);
            Assert.Contains("[EmailComposeTask]\n  To: \n  Subject: Earthquake Magnitude 4.7 - Berkeley\n  Body: Earthquake. Did you feel it?\nMagnitude 4.7\nWhere: Berkeley\n", email);
            var jpeg = File.ReadAllBytes(Path.Combine(pictures, "earthquakes.jpg"));
            // FF D8 is the JPEG start-of-image marker, so the saved file is checked to begin as a
            // JPEG.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { jpeg[0], jpeg[1] });
        }

        [Fact]
        public void MapCentresOnEachQuakeInTurnAndWraps()
        {
            Quakes("a, 10, 4.7, 37.92, -122.31, 8.1, First", "b, 20, 2.0, 1, 2, 5, Second");
            Start("cancel");

            var map = Do("tap map");

            // The map opens in Road mode, centred on the first quake, with a pin for each quake;
            // next moves to the second quake and then wraps back to the first.
            Assert.Contains("map: Road, centre 37.9200, -122.3100, zoom 10\n  pin 4.7 at 37.9200, -122.3100\n  pin 2 at 1.0000, 2.0000\ntbTitle: First\n", map);
            Assert.Contains("panelInformation: Vertical, Right\n  7+ (#FFFF0000)\n  6+ (#FFFFA500)\n  4+ (#FF008000)\n  2+ (#FF0000FF)\n  -2 (#FF800080)\n", map);
            Assert.Contains("tbTitle: Second", Do("tap next"));
            Assert.Contains("tbTitle: First", Do("tap next"));
            Assert.Contains("panelInformation: Horizontal, Left", Do("rotate landscape"));
            Assert.Contains("--- PageSettings ---", Do("tap tbLink"));
        }

        [Fact]
        public void MapOfAnEmptyListGoesBackToTheMainPage()
        {
            // A quake aged 100 falls outside the hour list shown first, which leaves the map
            // nothing to show.
            Quakes("a, 100, 4.7, 37.92, -122.31, 8.1, Not this hour");
            Start("cancel");

            Assert.Contains("--- MainPage ---", Do("tap map"));
        }

        [Fact]
        public void MainPageSharesTheAppAndOpensTheMakersLink()
        {
            Start("cancel");

            var share = Do("tap share");

            Assert.Contains("[ShareLinkTask]\n  Title: Earthquakes\n", share);
            Assert.Contains("  LinkUri: http://www.windowsphone.com/s?appid=YOUR_APP_ID\n", share);
            Assert.Contains("[WebBrowserTask]\n  Uri: http://www.appmaker.example/\n", Do("tap tbLink"));
        }
    }
}
