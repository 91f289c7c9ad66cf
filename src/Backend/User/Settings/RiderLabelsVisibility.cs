/*
 * Label visibility with Unset as zero, kept apart from an explicit Show or Hide.
 */
namespace Sydenor.Backend.User.Settings
{
    public enum RiderLabelsVisibility
    {
        Unset,
        Show,
        Hide
    }
}
