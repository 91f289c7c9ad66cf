/*
 * Camera distances from FirstPerson through Far; the ordinals rise in that declared order.
 */
namespace Sydenor.Backend.User.Settings
{
    public enum RiderCameraDistance
    {
        FirstPerson,
        Near,
        Middle,
        Far
    }
}
