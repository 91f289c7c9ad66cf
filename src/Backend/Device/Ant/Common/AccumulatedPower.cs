using Sydenor.Backend.Device.Ant.Elite;
using PeldaRia.Maths;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.Common
{
  /// <summary>
  /// Container object of accumulated power as sent in trainer data pages
  /// by devices that only support normal speed measurements.
  /// </summary>
  public class AccumulatedPower
  {
    /// <summary>
    /// Gets the Update Event Count
    /// This is a simple rolling count of the number of power messages sent
    /// and can be used to determine if a message has been missed.
    /// </summary>
    public byte UpdateEventCount { get; }

    /// <summary>
    /// Gets the Accumulated Power
    /// This is a simple rolling total which increments based on the calculated power for every Update Event.
    /// This can be used to determine average power.
    /// </summary>
    public ushort Power { get; }

    /// <summary>
    /// Create a container for accumulated power.
    /// </summary>
    /// <param name="updateEventCount">Message counter on device.</param>
    /// <param name="power">Accumulated power.</param>
    public AccumulatedPower(byte updateEventCount, ushort power)
    {
      // Both fields are rolling counters that wrap around, so only the differences between two
      // pages carry meaning.
      UpdateEventCount = updateEventCount;
      Power = power;
    }
  }
}
