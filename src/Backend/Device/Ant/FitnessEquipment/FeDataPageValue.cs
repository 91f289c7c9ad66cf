/*
 * Base class for fitness data pages. Once the page byte is parsed, it rejects pages outside the
 * data range and keeps the status bits taken from byte 7; GeneralStatus and LapToggle are both
 * derived from those bits.
 */
using System;
using System.Linq;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public abstract class FeDataPageValue : BaseFePageValue
    {
        private readonly FeGeneralStatusBits generalStatusBits;
        protected FeDataPageValue(byte[] data) : base(data)
        {
            // This check relies on the base constructor having already set Page.
            if (!IsDataPage())
            {
                throw new ArgumentException($"Data {data.ToHexString()} are not from FE Data Page");
            }

            generalStatusBits = (FeGeneralStatusBits) data.Msn(7);
        }

        public FeGeneralStatus GeneralStatus => 
            (FeGeneralStatus) ((byte) generalStatusBits & 0x07);

        public bool LapToggle => generalStatusBits.HasFlag(FeGeneralStatusBits.LapToggle);
    }
}
