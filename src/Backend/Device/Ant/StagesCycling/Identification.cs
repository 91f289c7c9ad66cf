using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Sydenor.Backend.Device.Ant.Extensions;

namespace Sydenor.Backend.Device.Ant.StagesCycling
{
    public static class Identification
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(Identification));

        /// <summary>
        /// The model name of a Stages Cycling device; null for another maker or an unknown model number,
        /// so the caller shows the raw number.
        /// </summary>
        public static string Model(this ModelIdentification value)
        {
            if (value.RawManufacturerId != ManufacturerId.stages_cycling)
            {
                log.Error($"Bad {nameof(value.RawManufacturerId)}: {value.RawManufacturerId}");
                return null;
            }

            switch ((ModelNumber)value.RawModelNumber)
            {
                case ModelNumber.PowerMeter:
                    return "Stages Power";
                case ModelNumber.Bike:
                    return "Stages Bike";
            }

            ManufacturerIdentificationExtension.LogOnceUnknown(value, "UnknownModelNumber");
            return null;
        }
    }
}
