using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Sydenor.Backend.Device.Ant.Extensions;

namespace Sydenor.Backend.Device.Ant.Wattbike
{
    public static class Identification
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(Identification));

        /// <summary>
        /// The model name of a Wattbike device; null for another maker or an unknown model number,
        /// so the caller shows the raw number.
        /// </summary>
        public static string Model(this ModelIdentification value)
        {
            if (value.RawManufacturerId != ManufacturerId.wattbike)
            {
                log.Error($"Bad {nameof(value.RawManufacturerId)}: {value.RawManufacturerId}");
                return null;
            }

            switch ((ModelNumber)value.RawModelNumber)
            {
                case ModelNumber.Trainer:
                    return "Trainer";
                case ModelNumber.Atom:
                    return "Atom";
                case ModelNumber.AtomX:
                    return "AtomX";
            }

            ManufacturerIdentificationExtension.LogOnceUnknown(value, "UnknownModelNumber");
            return null;
        }

        /// <summary>
        /// Wattbike counts hardware revisions from 1 as generations, shown as "v1", "v2"; 0 and
        /// 0xFF are not set and show the raw number.
        /// </summary>
        public static string HwRevision(this ModelIdentification value)
        {
            if (value.RawHwRevision == 0 || value.RawHwRevision == 0xFF)
            {
                return value.RawHwRevision.ToString();
            }

            return "v" + value.RawHwRevision;
        }
    }
}
