namespace Sydenor.Backend.Device.Ant.Common
{
  /// <summary>
  /// Class that receives cumulative power and computes power.
  /// </summary>
  public class AccumulatedPowerComputation
  {
    private AccumulatedPower lastPower;

    /// <summary>
    /// Power computed from cumulative power
    /// </summary>
    public double? Power { get; private set; }

    /// <summary>
    /// Process a new cumulative power value
    /// </summary>
    /// <param name="power">New cumulative power value</param>
    /// <returns>True if there is a new Power, false otherwise</returns>
    public bool Process(AccumulatedPower power)
    {
      // The first page only becomes the baseline; two pages are needed to compute a power value.
      if (lastPower == null || power == null)
      {
        lastPower = power;
        return false;
      }

      // A repeated event count means the page was sent again, and dividing by a zero count has to
      // be avoided.
      if (lastPower.UpdateEventCount == power.UpdateEventCount)
      {
        return false;
      }

      unchecked
      {
        // Byte and ushort arithmetic absorbs rollover. Example: count 250 to 2 gives 8, and power
        // 65530 to 10 gives 16.
        byte dCount = (byte)(power.UpdateEventCount - lastPower.UpdateEventCount);
        ushort dPower = (ushort)(power.Power - lastPower.Power);

        // Integer division truncates toward zero: dPower 1001 over dCount 4 gives 250 W.
        Power = dPower / dCount;
      }
      

      lastPower = power;
      return true;
    }
  }
}
