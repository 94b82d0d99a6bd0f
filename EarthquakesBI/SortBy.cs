/*
 * Sort keys that match EarthquakeItem's Date, Magnitude and Distance properties.
 */
namespace Earthquakes.BI
{
    public enum SortBy
    {
        Date,
        Magnitude,
        Distance
    }
}
