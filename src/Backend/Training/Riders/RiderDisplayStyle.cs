/*
 * Chooses between IRider's two name properties, NameShort and NameLong.
 */
namespace Sydenor.Backend.Training.Riders
{
    public enum RiderDisplayStyle
    {
        NameShort,
        NameLong
    }
}
