/*
 * Base class for cadence-only sensor pages: the constructor tags the page with the cadence device
 * type, takes the page number from the first byte, and builds a revolution sample from the 16-bit
 * fields at offsets 4 and 6.
 */
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Ant.Common;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.Cadence
{
  public abstract class BaseCadencePageValue : BasePageValue
  {
    #region Static methods for parsing pages' data

    /// <summary>
    /// Determines the page type of the current data
    /// </summary>
    public static CadencePage ParsePageType(byte b)
    {
      // Only the low seven bits select the page because the high bit is masked off; for example,
      // 0x84 parses as page 4.
      return (CadencePage)(byte)(b & 0x7F);
    }
    #endregion

    public Revolution CadenceRevolution { get; }
    public CadencePage Page { get; }

    protected BaseCadencePageValue(byte[] data) : base(AntDeviceType.CadenceOnly, data)
    {
      Page = BaseCadencePageValue.ParsePageType(RawData[0]);
      CadenceRevolution = new Revolution
      {
        RawTime = data.ToUInt16(4),
        Count = data.ToUInt16(6)
      };
    }

    public override CommandResponseCode ToDeviceCommandResponseCode()
    {
      return CommandResponseCode.Success;
    }
  }
}
