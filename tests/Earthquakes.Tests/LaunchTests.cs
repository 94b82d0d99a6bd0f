using Earthquakes.BI;
using Xunit;

namespace Earthquakes.Tests
{
    public class LaunchTests : PhoneTest
    {
        [Fact]
        public void FirstLaunchAsksForLocationOnceAndShowsTheVersion()
        {
            var first = Play("ok");

            Assert.Contains("Allow access to my location?", first);
            Assert.Contains("txtApplicationTitle: Earthquakes v1.0", Last(first));
            Assert.Contains("[past hour] | past day | past 7 days", Last(first));
            Assert.True(IsolatedStorage.ReadToIsolatedStorage("AllowAccessLocation", false));
            Assert.False(IsolatedStorage.ReadToIsolatedStorage("IsFirstStart", true));

            var second = Play("tap settings");

            Assert.DoesNotContain("Allow access to my location?", second);
            Assert.Contains("tsAllowAccessLocation: Allow access to my location: On", second);
            Assert.Contains("rbKilometers: (o) kilometers", second);
            Assert.Contains("rbSortMagnitude: (o) magnitude", second);
            Assert.Contains("rbShareSms: (o) SMS", second);
        }
    }
}
