using PeldaRia.Maths;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.Common
{
  /// <summary>
  /// Container object of torque as sent in trainer data pages
  /// </summary>
  public class Torque
  {
    /// <summary>
    /// Gets the Update Event Count
    /// This is a simple rolling count of the number of power messages sent
    /// and can be used to determine if a message has been missed.
    /// </summary>
    public byte UpdateEventCount { get; }

    /// <summary>
    /// Gets the Wheel Ticks
    /// This is a simple rolling count of the number of WHEEL revolutions (wheel ticks).
    /// </summary>
    public byte WheelTicks { get; }

    /// <summary>
    /// Gets the Accumulated Wheel Period
    /// This is a simple rolling total which increments based on the latest WHEEL measurement.
    /// </summary>
    public ushort AccumulatedWheelPeriod { get; }

    /// <summary>
    /// Gets the Accumulate Torque
    /// </summary>
    public ushort AccumulatedTorque { get; }

    /// <summary>
    /// Constructs a torque container
    /// </summary>
    /// <param name="updateEventCount">Message counter on device.</param>
    /// <param name="wheelTicks">Number of WHEEL revolutions.</param>
    /// <param name="accumulatedWheelPeriod">Last WHEEL measurement.</param>
    /// <param name="accumulatedTorque">Accumulated torque</param>
    public Torque(byte updateEventCount, byte wheelTicks, ushort accumulatedWheelPeriod, ushort accumulatedTorque)
    {
      // These are all rolling counters that wrap. Consumers use only the wrapped differences
      // between pages.
      UpdateEventCount = updateEventCount;
      WheelTicks = wheelTicks;
      AccumulatedWheelPeriod = accumulatedWheelPeriod;
      AccumulatedTorque = accumulatedTorque;
    }
  }
}
