/*
 * Event subtypes: races and group rides.
 */
namespace Sydenor.Backend.Recombee.Models
{
    public enum RecombeeEventType
    {
        Race,
        GroupRide
    }
}
