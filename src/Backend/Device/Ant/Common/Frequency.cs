namespace Sydenor.Backend.Device.Ant.Common
{
  /// <summary>
  /// Represents a frequency value computed from the device.
  /// Because of the device resolution limitations we receive values of count and time in packets
  /// and each packet is different from the previous one. To avoid big fluctuations of the frequency
  /// we keep track of the last two packets and use them both to calculate
  /// the frequency.
  /// 
  /// @formatter:off Rotating frequency table
  /// | range in RPM | 25 Hz | 15 Hz | 10 Hz |  4 Hz |
  /// |--------------|------:|------:|------:|------:|
  /// |     Ht/P     |   600 |  1200 |  2000 |  5000 |
  /// | WHEEL/P      |   128 |   256 |   400 |  1000 |
  /// | POWER/P      |    64 |   128 |   200 |   500 |
  /// @formatter:on
  /// </summary>
  public class Frequency
  {
    /// <summary>
    /// Counts the pages whose time did not advance. Once it reaches 10, Value reports 0 to show
    /// that rotation has stopped.
    /// </summary>
    private int sameValuesCounter;

    public Revolution? Revolution1 { get; private set; }

    public Revolution? Revolution2 { get; private set; }

    public readonly ulong CountOverflow;
    public readonly ulong TimeOverflow;
    public readonly double TimeResolution;

    /// <summary>
    /// Create a container for frequency values.
    /// Must be created with sufficient set of packets for proper calculation,
    /// see global comment.
    /// </summary>
    public Frequency(ulong countOverflow, ulong timeOverflow, ulong timeResolution)
    {
      CountOverflow = countOverflow;
      TimeOverflow = timeOverflow;
      TimeResolution = timeResolution;
    }

    /// <summary>
    /// Gets the average frequency of rotation from the packets
    /// </summary>
    public double Value => ComputeValue(Revolution1, Revolution2);

    /// <summary>
    /// Keeps the two most recent samples with distinct times. A sample with a repeated time is
    /// rejected, and the pair is not shifted.
    /// </summary>
    public bool AddNew(Revolution r)
    {
      if (Revolution1 == null)
      {
        Revolution1 = r;
        return true;
      }

      if (Revolution2 == null)
      {
        // The second slot is filled only once time has advanced. Otherwise the difference in time
        // would be zero.
        if (IsValidToAddNew(Revolution1.Value, r))
        {
          Revolution2 = r;
          return true;
        }

        return false;
      }

      if (IsValidToAddNew(Revolution2.Value, r))
      {
        Revolution1 = Revolution2;
        Revolution2 = r;
        // Any advancing sample resets the stop counter.
        sameValuesCounter = 0;
        return true;
      }

      sameValuesCounter++;
      return false;
    }

    private static bool IsValidToAddNew(Revolution oldRevolution, Revolution newRevolution)
    {
      return newRevolution.RawTime != oldRevolution.RawTime;
    }

    private double ComputeValue(Revolution? lastValue, Revolution? newValue)
    {
      if (sameValuesCounter >= 10)
      {
        return 0.0D;
      }

      // NaN signals that fewer than two usable samples have been received.
      if (newValue == null || lastValue == null)
      {
        return double.NaN;
      }

      if (newValue.Value.RawTime != lastValue.Value.RawTime)
      {
        // Adding the overflow value before the modulo keeps unsigned differences positive across a
        // wrap. Example: with overflow 65536, a count of 65530 to 4 gives 10.
        var dCount = (CountOverflow + newValue.Value.Count - lastValue.Value.Count) % CountOverflow;
        var dTime = (TimeOverflow + newValue.Value.RawTime - lastValue.Value.RawTime) % TimeOverflow;
        // Returns events per second: dCount divided by the elapsed seconds, where elapsed seconds
        // are raw ticks over resolution.
        return dCount / ((double)dTime / TimeResolution);
      }

      return double.NaN;
    }

    public override string ToString()
    {
      return $"CountOverflow: {CountOverflow}, TimeOverflow: {TimeOverflow}, " +
        $"TimeResolution: {TimeResolution}\n" +
        $"r1: {Revolution1}, r2: {Revolution2}";
    }
  }

  /// <summary>
  /// Device revolution
  /// </summary>
  public struct Revolution
  {
    /// <summary>
    /// Time at which a revolution occurred (with a device-defined resolution)
    /// </summary>
    public ulong RawTime;

    /// <summary>
    /// Device count
    /// </summary>
    public ulong Count;

    public override string ToString()
    {
      return $"Time: {RawTime}, Count: {Count}";
    }
  }
}
