namespace Sydenor.Backend.Device.Ant.Common
{
  /// <summary>
  /// Container object of standard fields for battery status as sent in common data pages.
  /// </summary>
  public readonly struct BatteryStatus
  {
    /// <summary>
    /// 0xFF in the level field means the device does not report a percentage.
    /// </summary>
    public const byte InvalidBatteryValue = 0xFF;
    public const byte InvalidVoltageValue = 0x0F;

    const double FractionalVoltageResolution = 256.0;

    /// <summary>
    /// Gets the Battery Level
    /// Battery level represented as a percent. If Battery Level not supported the value will be null.
    /// </summary>
    public byte? BatteryLevel { get; }

    /// <summary>
    /// Gets the Voltage
    /// Voltage of battery represented as volts. If Battery Voltage not supported the value will be null.
    /// </summary>
    public double? Voltage { get; }

    /// <summary>
    /// Battery status.
    /// </summary>
    public BatteryLifeStatus BatteryLife { get; }

    /// <summary>
    /// Fields of a battery page: the level in percent (null or 0xFF when not sent), the
    /// fractional voltage in 1/256 V and the descriptive byte (bits 0-3 coarse voltage, bits 4-6
    /// battery status).
    /// </summary>
    public BatteryStatus(byte? batteryLevel, byte fractionalVoltage, byte descriptive)
    {
      BatteryLife = (BatteryLifeStatus)((descriptive >> 4) & 0x07);
      var coarseVoltage = descriptive & 0x0F;
      Voltage = coarseVoltage == InvalidVoltageValue ? (double?)null : coarseVoltage + fractionalVoltage / FractionalVoltageResolution;
      BatteryLevel = GetBatteryLevel(batteryLevel, BatteryLife);
    }

    private static byte? GetBatteryLevel(byte? level, BatteryLifeStatus batteryStatus)
    {
      // When the percentage is missing, an estimate is derived from the coarse life status.
      if (level != null && level.Value != InvalidBatteryValue)
        return level;

      // The status buckets map to fixed steps of 100, 75, 50, 25 and 0. Reserved, invalid and
      // unknown statuses give null.
      return batteryStatus switch
      {
        BatteryLifeStatus.New => 100,
        BatteryLifeStatus.Good => 75,
        BatteryLifeStatus.Ok => 50,
        BatteryLifeStatus.Low => 25,
        BatteryLifeStatus.Critical => 0,
        BatteryLifeStatus.Reserved0X00 => null,
        BatteryLifeStatus.Invalid => null,
        _ => null,
      };
    }
  }
}
