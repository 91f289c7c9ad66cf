using System;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
  /// <see cref="Sydenor.Backend.Device.Ant.FitnessEquipment.BaseParams" />
  public class WindParams : BaseParams
  {
    /// <summary>
    /// [kg/m]
    /// </summary>
    public double Cw { get; }
    /// <summary>
    /// [km/h]
    /// </summary>
    public int? Ws { get; }
    /// <summary>
    /// [0-1]
    /// </summary>
    public double? Df { get; }

    /// <summary>
    /// Construct a wind params from set data values.
    /// </summary>
    /// <param name="parameters">Parameters of the device to create wind params.</param>
    public WindParams(SimModeParameters parameters, IDeviceEnvironment deviceEnvironment)
      : this(parameters.WindResistanceCoefficient, (int)Math.Round(UnitConverter.ConvertSpeed(deviceEnvironment.WindSpeed, Unit.MetersPerSecond, Unit.KilometersPerHour)), 1.0)
    {
    }

    /// <summary>
    /// Construct a wind params from set data values.
    /// </summary>
    /// <param name="cw">Cw value in kg/m</param>
    /// <param name="ws">wind speed value in km/h</param>
    /// <param name="df">Wind drafting factor</param>
    public WindParams(double cw, int? ws = null, double? df = null)
    {
      // Cw is always clamped to 0-1.86 kg/m, so at 0.01 resolution the encoded byte stays within
      // 0-186 and never collides with the 0xFF "not set" marker.
      Cw = cw.Clamp(CwMin, CwMax);
      if (ws != null)
      {
        // Clamping to -127..127 keeps Ws + WsOffset within 0-254, so a set wind speed never
        // encodes as 255.
        Ws = ws.Value.Clamp(WsMin, WsMax);
      }
      if (df != null)
      {
        // Df is clamped to 0-1, which encodes as 0-100 at 0.01 resolution.
        Df = df.Value.Clamp(DfMin, DfMax);
      }
    }

    /// <summary>
    /// Parse wind params from bytes.
    /// </summary>
    /// <param name="data">Bytes to parse.</param>
    public WindParams(byte[] data) : base(data, 7)
    {
      // A byte of 0xFF means the field is absent; Cw then keeps its default of 0 and Ws and Df
      // stay null.
      byte val = data.ToUInt8(4);
      if (val != 0xFF)
      {
        Cw = val * CwResolution;
      }
      val = data.ToUInt8(5);
      if (val != 0xFF)
      {
        // Wind speed travels with an offset of 127: raw 137 decodes to +10 km/h and raw 117 to -10
        // km/h.
        Ws = val - WsOffset;
      }
      val = data.ToUInt8(6);
      if (val != 0xFF)
      {
        Df = val * DfResolution;
      }
    }

    public override int GetHashCode()
    {
      return (Cw.GetHashCode() * 397 ^ Ws.GetHashCode())
             * 397 ^ Df.GetHashCode();
    }

    protected override byte[] GenerateBytes()
    {
      // Example: Cw 0.51 gives raw 51. Rounding before the cast stops 0.51 / 0.01 from truncating
      // to 50.
      double rawCw = Math.Round(Cw / CwResolution);
      // An unset value writes 255, the same marker the byte parser treats as absent, so a written
      // page parses back to null.
      int rawWs = Ws == null ? DefaultValue : Ws.Value + WsOffset;
      double rawDf = Df == null ? DefaultValue : Math.Round(Df.Value / DfResolution);

      var bytes = new MemoryStreamWriter();
      // The first four payload bytes are written as 0xFF, and the parser reads only bytes 4 to 6.
      bytes.Write((byte)DefaultValue); // Reserved
      bytes.Write((byte)DefaultValue); // Reserved
      bytes.Write((byte)DefaultValue); // Reserved
      bytes.Write((byte)DefaultValue); // Reserved
      bytes.Write((byte)rawCw);        // Cw
      bytes.Write((byte)rawWs);        // Ws
      bytes.Write((byte)rawDf);        // Df
      return bytes.GetBytes();
    }

#region Constants
    private const double CwMin = 0;
    private const double CwMax = 1.86;

    private const double CwResolution = 0.01;

    private const int WsMin = -127;
    private const int WsMax = 127;
    private const int WsOffset = 127;

    private const double DfMin = 0;
    private const double DfMax = 1;

    private const double DfResolution = 0.01;

    private const double DfDefault = 1.0;

    public const int DefaultValue = 255;
#endregion
  }
}
