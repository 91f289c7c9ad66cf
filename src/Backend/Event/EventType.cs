/*
 * Lists the two kinds of event: race and group ride.
 */
namespace Sydenor.Backend.Event
{
    public enum EventType
    {
        Race,
        GroupRide
    }
}
