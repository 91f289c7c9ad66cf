/*
 * Decodes the trainer torque page into a Torque value built from wheel ticks, instantaneous
 * cadence, wheel period and accumulated wheel torque.
 */
using Sydenor.Backend.Device.Ant.Common;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public class TrainerTorqueFePageValue : FeDataPageValue
    {
        public Torque WheelTorque { get; }

        public TrainerTorqueFePageValue(byte[] data) : base(data)
        {
            CheckPage(FePage.SpecificTrainerTorque0X1A);

            var wheelTicks = data.ToUInt8(1);
            var instantCadence = data.ToUInt8(2);
            var wheelPeriod = data.ToUInt16(3);
            var accWheelTorque = data.ToUInt16(5);
            // Only raw counters are passed on; FecDevice hands them to WheelTorqueComputation,
            // which turns them into speed and power.
            WheelTorque = new Torque(wheelTicks, instantCadence, wheelPeriod, accWheelTorque);

            data.Lsn(7);
        }
    }
}
