/*
 * Lists the ways an item can be shared: SMS or email.
 */
namespace Earthquakes.BI
{
    public enum ShareVia
    {
        Sms,
        Email
    }
}
