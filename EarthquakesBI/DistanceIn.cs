/*
 * Chooses miles or kilometers; Between uses the matching Earth radius.
 */
namespace Earthquakes.BI
{
    public enum DistanceIn
    {
        Miles,
        Kilometers
    }
}
