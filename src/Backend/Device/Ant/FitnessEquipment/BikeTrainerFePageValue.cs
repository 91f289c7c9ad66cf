/*
 * Reads the trainer-specific fitness page. After the base checks that it is a data page, it
 * decodes cadence, instant and accumulated power, and the trainer flags. A field is left null when
 * its raw value is the invalid marker.
 */
using Sydenor.Backend.Device.Ant.Common;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public class BikeTrainerFePageValue : FeDataPageValue
    {
        private const int InvalidRawPower = 0xFFF;

        public BikeTrainerFePageValue(byte[] data) : base(data)
        {
            CheckPage(FePage.SpecificTrainerBikePage0X19);
            var updateEventMessageCount = data.ToUInt8(1);
            var rawCadence = data.ToUInt8(2);
            // A raw cadence of 255 leaves Cadence null.
            if (rawCadence != 255)
            {
                Cadence = rawCadence;
            }
            
            var accumulatedPower = data.ToUInt16(3);
            var rawPower = data.ToUInt12(5);
            // When instant power holds the invalid marker 0xFFF, AccumulatedPower is also left
            // null, even though its raw bytes were read.
            if (rawPower != InvalidRawPower)
            {
                InstantPower = rawPower;
                AccumulatedPower = new AccumulatedPower(updateEventMessageCount, accumulatedPower);
            }
            var cycleLength = data.Msn(6);
            TrainerFlagsBits = (FeTrainerFlagsBits) data.Lsn(7);
        }

        public FeTrainerFlagsBits TrainerFlagsBits { get; }
        public byte? Cadence { get; }
        public int? InstantPower { get; }
        public AccumulatedPower AccumulatedPower { get;  }
    }
}
