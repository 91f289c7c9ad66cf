using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Sydenor.Backend.Device.Ant.Extensions;

namespace Sydenor.Backend.Device.Ant.Saris
{
    public static class Identification
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(Identification));

        /// <summary>
        /// The model name of a Saris device; null for another maker or an unknown model number,
        /// so the caller shows the raw number.
        /// </summary>
        public static string Model(this ModelIdentification value)
        {
            if (value.RawManufacturerId != ManufacturerId.saris)
            {
                log.Error($"Bad {nameof(value.RawManufacturerId)}: {value.RawManufacturerId}");
                return null;
            }

            switch ((ModelNumber)value.RawModelNumber)
            {
                case ModelNumber.H3:
                    return "H3";
                case ModelNumber.M2:
                    return "M2";
                case ModelNumber.Magnus:
                    return "Magnus";
                case ModelNumber.Mp1:
                    return "MP1";
            }

            ManufacturerIdentificationExtension.LogOnceUnknown(value, "UnknownModelNumber");
            return null;
        }
    }
}
