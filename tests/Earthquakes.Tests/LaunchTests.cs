/*
 * Checks the first launch's location prompt and the flags it saves, and that a second launch skips
 * the prompt and shows the default settings.
 */
using Earthquakes.BI;
using Xunit;

namespace Earthquakes.Tests
{
    public class LaunchTests : PhoneTest
    {
        [Fact]
        public void FirstLaunchAsksForLocationOnceAndShowsTheVersion()
        {
            var first = Start("ok");

            Assert.Contains("Allow access to my location?", first);
            Assert.Contains("txtApplicationTitle: Earthquakes v1.0", first);
            Assert.Contains("[past hour] | past day | past 7 days", first);
            Assert.True(IsolatedStorage.ReadToIsolatedStorage("AllowAccessLocation", false));
            Assert.False(IsolatedStorage.ReadToIsolatedStorage("IsFirstStart", true));

            // Start is given no answers here: the first launch has cleared IsFirstStart, so the
            // prompt does not come again.
            var second = Start();
            var settings = Do("tap settings");

            Assert.DoesNotContain("Allow access to my location?", second);
            Assert.Contains("tsAllowAccessLocation: Allow access to my location: On", settings);
            Assert.Contains("rbKilometers: (o) kilometers", settings);
            Assert.Contains("rbSortMagnitude: (o) magnitude", settings);
            Assert.Contains("rbShareSms: (o) SMS", settings);
        }
    }
}
