/*
 * Kinds of sample source device, numbered 0 to 5, with SimpleDevice first.
 */
namespace Sydenor.Backend.Device
{
    public enum SourceDeviceType
    {
        SimpleDevice = 0,
        DistributedSystem,
        ClassicTrainer,
        BikeDeviceSet,
        RunDeviceSet,
        ResistanceController
    }
}
