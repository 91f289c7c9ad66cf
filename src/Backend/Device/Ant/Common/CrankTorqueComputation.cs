using System;
using PeldaRia.Maths;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.Backend.Device.Ant.Common
{
  /// <summary>
  /// Class that receives cumulative torque and computes cadence and power.
  /// </summary>
  public class CrankTorqueComputation
  {
    private Torque lastTorque;

    /// <summary>
    /// Cadence computed from cumulative power.
    /// </summary>
    public double? Cadence { get; private set; }

    /// <summary>
    /// Power computed from cumulative torque.
    /// </summary>
    public double? Power { get; private set; }

    /// <summary>
    /// Process a new cumulative torque.
    /// </summary>
    /// <param name="torque">New cumulative torque</param>
    /// <returns>True if there are new cadence and power, false otherwise</returns>
    public bool Process(Torque torque)
    {
      // The first page only becomes the baseline. No values can be produced until a second page
      // arrives.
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
      // An unchanged period while events still advance is reported as stopped: cadence and power
      // are 0.
      if (dTime == 0)
      {
        Cadence = 0.0;
        Power = 0.0;
      }
      else
      {
        unchecked
        {
          // The period is in 1/2048 s. Example: 1 event over 2048 ticks is one revolution per
          // second, which is 60 rpm.
          Cadence = 60.0 * dCount / (dTime / 2048.0);
          ushort dTorque = (ushort)(torque.AccumulatedTorque - lastTorque.AccumulatedTorque);
          // The torque counter is in 1/32 Nm, so power is 2π·(dTorque/32)/(dTime/2048), which
          // equals 128π·dTorque/dTime.
          Power = 128 * Math.PI * dTorque / dTime;
        }
      }
      lastTorque = torque;
      return true;
    }

  }
}
