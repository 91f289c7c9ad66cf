using System;
using PeldaRia.Maths;

namespace Sydenor.Backend.Device.Ant.Common
{
  /// <summary>
  /// Crank torque frequency sample. The constructor rejects any slope or timestamp outside the
  /// accepted range.
  /// </summary>
  public class CrankTorqueFrequency
  {
    private const int RawSlopeMin = 100;
    private const int RawSlopeMax = 500;
    private const int RawTimeStampMin = 0;
    public const int RawTimeStampMax = 65400;

    /// <summary>
    /// Update event count. See datasheet
    /// </summary>
    public byte UpdateEventCount { get; }

    /// <summary>
    /// Slope in 0.1 Nm/Hz
    /// </summary>
    public double Slope { get; }

    /// <summary>
    /// Time stamp, with 1/2000 s resolution
    /// </summary>
    public ushort RawTimeStamp { get; }

    /// <summary>
    /// Accumulated torque by 'time' in the range of 0-65400 1/2000 s.
    /// </summary>
    public ushort TorqueTicks { get; }

    public CrankTorqueFrequency(byte updateEventCount, ushort slope, ushort rawTimeStamp, ushort torqueTicks)
    {
      // Slope must be 100 to 500 in units of 0.1 Nm/Hz, that is 10 to 50 Nm/Hz. This also keeps
      // the slope divisor in the power formula nonzero.
      if (!((int)slope).InBounds(RawSlopeMin, RawSlopeMax))
      {
        throw new ArgumentException($"Slope {slope} not in valid range, should be {RawSlopeMin}-{RawSlopeMax} [1/10 Nm/Hz]", nameof(slope));
      }

      // The timestamp must not exceed 65400, which is the wrap modulus used by the computation.
      if (!((int)rawTimeStamp).InBounds(RawTimeStampMin, RawTimeStampMax))
      {
        throw new ArgumentException($"Time stamp {rawTimeStamp} not in valid range, should be 0-65400 [1/2000 s]", nameof(rawTimeStamp));
      }

      UpdateEventCount = updateEventCount;
      Slope = slope; // Slope in 0.1 Nm/Hz
      RawTimeStamp = rawTimeStamp;
      TorqueTicks = torqueTicks; // Torque in 1/2000 s
    }
  }
}
