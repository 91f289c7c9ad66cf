using System;
using PeldaRia.Maths;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.Backend.Device.Ant.Common
{
  /// <summary>
  /// Class that receives cumulative torque and computes speed and power.
  /// </summary>
  public class WheelTorqueComputation
  {
    private readonly IDeviceEnvironment settings;
    private Torque lastTorque;

    /// <summary>
    /// Speed computed from cumulative torque.
    /// </summary>
    public double? Speed { get; private set; }

    /// <summary>
    /// Power computed from cumulative torque.
    /// </summary>
    public double? Power { get; private set; }

    public WheelTorqueComputation(IDeviceEnvironment settings)
    {
      this.settings = settings;
    }

    /// <summary>
    /// Process a new cumulative torque.
    /// </summary>
    /// <param name="torque">New cumulative torque</param>
    /// <returns>True if there are new speed and power, false otherwise</returns>
    public bool Process(Torque torque)
    {
      // The first page only becomes the baseline. No speed or power can be derived from it.
      if (lastTorque == null)
      {
        lastTorque = torque;
        return false;
      }

      // Casting to byte handles rollover of the 8-bit event counter.
      byte dCount = unchecked((byte)(torque.UpdateEventCount - lastTorque.UpdateEventCount));
      if (dCount == 0)
      {
        return false;
      }

      ushort dTime = unchecked((ushort)(torque.AccumulatedWheelPeriod - lastTorque.AccumulatedWheelPeriod));
      // A wheel period that does not advance is reported as stopped: speed and power are 0.
      if (dTime == 0)
      {
        Speed = 0.0;
        Power = 0.0;
      }
      else
      {
        unchecked
        {
          // The period is in 1/2048 s. Example: with a 2.1 m circumference, 1 event over 2048
          // ticks gives 2.1 per second, in the units of WheelCircumference.
          Speed = settings.WheelCircumference * dCount / (dTime / 2048.0);
          ushort dTorque = (ushort)(torque.AccumulatedTorque - lastTorque.AccumulatedTorque);
          // Same torque formula as the crank computation: a 1/32 Nm torque counter over a 1/2048 s
          // period gives 128π·dTorque/dTime.
          Power = 128 * Math.PI * dTorque / dTime;
        }
      }
      lastTorque = torque;
      return true;
    }
  }
}
