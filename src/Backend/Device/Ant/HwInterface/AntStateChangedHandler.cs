/*
 * Signature of the event raised when the ANT stick's state changes.
 */
namespace Sydenor.Backend.Device.Ant.HwInterface
{
    public delegate void AntStateChangedHandler(IAntHwInterface sender, AntState state);
}
