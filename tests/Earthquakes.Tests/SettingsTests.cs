/*
 * Checks that choices made in the settings persist across launches and change the lists, and how
 * location permission ties into distance sorting and notifications. Answers to message boxes go to
 * Start in the order the prompts appear.
 */
using System;
using Earthquakes.BI;
using Microsoft.Phone.Scheduler;
using Xunit;

namespace Earthquakes.Tests
{
    public class SettingsTests : PhoneTest
    {
        [Fact]
        public void ChoicesAreReadAgainAtTheNextLaunch()
        {
            // In date order the newest comes first (5, then 10, then 30), which is the reverse of
            // magnitude order (4.0, 2.0, 1.0), so the list shows that the saved sort was used.
            Quakes("a, 10, 2.0, 1, 1, 5, Older small", "b, 5, 1.0, 1, 1, 5, Newest smallest", "c, 30, 4.0, 1, 1, 5, Oldest large");
            Start("cancel");
            Do("tap settings");
            Do("tap rbMiles");
            Do("tap rbSortDate");
            Do("tap rbShareEmail");
            Do("pick lpColorLowerThan2 Yellow");
            Do("swipe 3");
            Do("type tbMaxDistancePush 120");
            Do("type tbMinMagnitudePush 4.5");

            var main = Start();
            var settings = Do("tap settings") + Do("swipe 2") + Do("swipe 3");

            Assert.Equal(new[] { "Newest smallest", "Older small", "Oldest large" }, Places(main));
            // #FFFFFF00 is yellow in ARGB, the colour picked for magnitudes lower than 2.
            Assert.Contains("M 1.0 (#FFFFFF00)", main);
            Assert.Contains("rbMiles: (o)", settings);
            Assert.Contains("rbSortDate: (o)", settings);
            Assert.Contains("rbShareEmail: (o)", settings);
            Assert.Contains("lower than 2: Yellow", settings);
            Assert.Contains("tbMaxDistancePush: [120]", settings);
            Assert.Contains("tbMinMagnitudePush: [4.5]", settings);
        }

        [Fact]
        public void DistanceShowsInTheChosenUnitsAndSortsNearestFirst()
        {
            Quakes("far, 10, 5.0, 40, -120, 5, Far", "near, 20, 1.0, 37.9, -122.3, 5, Near");
            Start("ok");
            Do("location 37.8 -122.3");
            Do("tap settings");
            Do("tap rbSortDistance");
            Do("tap rbMiles");

            var main = Do("back");

            Assert.Equal(new[] { "Near", "Far" }, Places(main));
            Assert.Contains("| Near | ", main);
            // Near lies 0.1 degree of latitude north of the phone, about 11.1 km or 6.9 miles,
            // which shows rounded as 7 miles.
            Assert.Contains("| 7 miles |", main);
        }

        [Fact]
        public void DecliningLocationForADistanceSortRestoresTheButtons()
        {
            // The first cancel answers the launch prompt, and the second answers the prompt raised
            // by tapping the distance sort.
            Start("cancel", "cancel");
            Do("tap settings");

            var settings = Do("tap rbSortDistance");

            Assert.Contains("Allow access to my location?", settings);
            Assert.Contains("rbSortMagnitude: (o)", settings);
            Assert.Contains("rbSortDistance: ( )", settings);
            Assert.Equal(SortBy.Magnitude, App.Context.SortBy);
            Assert.False(App.Context.AllowAccessLocation);
        }

        [Fact]
        public void NotificationsRegisterTheAgentAndAskForLocationFirst()
        {
            // The launch prompt is cancelled; the first toggle's location prompt is cancelled too,
            // so it stays Off with no agent; the second toggle's prompt is accepted.
            Start("cancel", "cancel", "ok");
            Do("tap settings");
            Do("swipe 3");

            Assert.Contains("Notify me of close earthquakes: Off", Do("tap tsActivateNotifications"));
            Assert.Null(ScheduledActionService.Find("Push Notification Earthquakes"));
            Assert.Contains("Notify me of close earthquakes: On", Do("tap tsActivateNotifications"));
            Assert.True(App.Context.AllowAccessLocation);
            Assert.NotNull(ScheduledActionService.Find("Push Notification Earthquakes"));
            Do("tap tsActivateNotifications");
            Assert.Null(ScheduledActionService.Find("Push Notification Earthquakes"));
        }

        [Fact]
        public void TurningLocationOffResetsDistanceSortAndNotifications()
        {
            Start("ok");
            Do("tap settings");
            Do("tap rbSortDistance");
            Do("swipe 3");
            Do("tap tsActivateNotifications");
            Do("swipe 1");

            Assert.Contains("Allow access to my location: Off", Do("tap tsAllowAccessLocation"));
            // Losing location falls back to date sort, not to the magnitude sort that a new launch
            // starts with.
            Assert.Equal(SortBy.Date, App.Context.SortBy);
            Assert.False(App.Context.ActivateNotifications);
            Assert.Null(ScheduledActionService.Find("Push Notification Earthquakes"));
        }

        [Fact]
        public void LowMemoryPhoneHasNoNotificationsItem()
        {
            // 62914560 bytes is 60 MB (60 × 1024 × 1024), and with that limit the settings pivot
            // lists only general and colours. The variable is cleared in finally so that later
            // tests see a normal phone.
            Environment.SetEnvironmentVariable("PHONE_WORKING_SET_LIMIT", "62914560");
            try
            {
                Start("cancel");
                Assert.Contains("[general] | colours\n", Do("tap settings"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PHONE_WORKING_SET_LIMIT", null);
            }
        }
    }
}
