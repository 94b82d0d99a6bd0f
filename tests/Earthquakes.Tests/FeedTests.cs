/*
 * Checks the three quake lists built from the feed and the colour bands given to magnitudes.
 */
using System.Globalization;
using System.Windows.Media;
using Earthquakes.Converters;
using Xunit;

namespace Earthquakes.Tests
{
    public class FeedTests : PhoneTest
    {
        [Fact]
        public void ListsHoldTheirWindowsLargestFirst()
        {
            // By what the asserts show, the second field places each quake in time: 10 and 50
            // reach the hour list, 70 first reaches the day list, 3000 only the week list, and
            // 11000 no list.
            Quakes("a, 10, 2.0, 1, 1, 5.5, Hour small",
                   "b, 50, 4.5, 1, 1, 5.5, Hour large",
                   "c, 70, 3.0, 1, 1, 5.5, Day only",
                   "d, 3000, 2.4, 1, 1, 5.5, Week too small",
                   "e, 3000, 6.0, 1, 1, 5.5, Week",
                   "f, 11000, 7.0, 1, 1, 5.5, Too old");

            var hour = Start("cancel");

            Assert.Equal(new[] { "Hour large", "Hour small" }, Places(hour));
            Assert.Contains("| 5.50 km", hour);
            Assert.DoesNotContain("Loading", hour);
            Assert.Equal(new[] { "Hour large", "Day only", "Hour small" }, Places(Do("swipe 2")));
            // The week list drops Week too small at 2.4 and Hour small at 2.0 while keeping Day
            // only at 3.0, so it has a magnitude floor above 2.4.
            Assert.Equal(new[] { "Week", "Hour large", "Day only" }, Places(Do("swipe 3")));
        }

        [Fact]
        public void RefreshPicksUpANewQuake()
        {
            Quakes("a, 10, 2.0, 1, 1, 5, First");
            Start("cancel");
            Quakes("a, 10, 2.0, 1, 1, 5, First", "b, 1, 3.0, 1, 1, 5, Second");

            Assert.Equal(new[] { "Second", "First" }, Places(Do("tap refresh")));
        }

        [Fact]
        public void MagnitudeBandsTakeTheColourOfTheirLowerEdge()
        {
            Start("cancel");
            var converter = new MagnitudeToColorConverter();
            var culture = CultureInfo.InvariantCulture;

            // Each band includes its lower edge: 7.0 takes the 7+ colour, 6.99 the 6+ one, and
            // 1.99 falls to the lowest band.
            Assert.Same(App.Context.ColorGreaterThan7.Brush, converter.Convert(7.0, typeof(Brush), null, culture));
            Assert.Same(App.Context.ColorGreaterThan6.Brush, converter.Convert(6.99, typeof(Brush), null, culture));
            Assert.Same(App.Context.ColorGreaterThan4.Brush, converter.Convert(4.0, typeof(Brush), null, culture));
            Assert.Same(App.Context.ColorGreaterThan2.Brush, converter.Convert(2.0, typeof(Brush), null, culture));
            Assert.Same(App.Context.ColorLowerThan2.Brush, converter.Convert(1.99, typeof(Brush), null, culture));
            Assert.Equal("#FFFF0000", App.Context.ColorGreaterThan7.Brush.ToString());
        }
    }
}
