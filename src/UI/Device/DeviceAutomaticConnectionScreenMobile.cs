/*
 * Uses the base connection screen unchanged, adding no members.
 */
namespace Sydenor.UI.Device
{
    public class DeviceAutomaticConnectionScreenMobile : DeviceAutomaticConnectionScreenBase
    {
    }
}
