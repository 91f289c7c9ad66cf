/*
 * Reads the standard power-only page (0x10): event count, pedal balance, cadence, accumulated
 * power and instant power. A 0xFF in the balance or cadence byte means that value is absent.
 * PedalBalance is the immutable value built from the balance byte.
 */
using Sydenor.Backend.Device.Ant.Common;
using PeldaRia.Maths;
using PeldaRia.Utils;
using System;

namespace Sydenor.Backend.Device.Ant.BikePower
{
    public readonly struct PedalBalance
    {
        public PedalBalance(int contribution, PedalBalanceSource source)
        {
            // Rejects anything outside 0 to 100 with ArgumentOutOfRangeException; the page reader
            // clamps before calling, so page bytes never reach this throw.
            if (contribution < 0 || contribution > 100)
            {
                throw new ArgumentOutOfRangeException(nameof(contribution), $"parameter {nameof(contribution)}  must be in range <0,100>");
            }
            PowerContribution = contribution;
            // An undefined source value is mapped to Unknown instead of being kept.
            Source = EnumUtils<PedalBalanceSource>.IsDefined(source) ? source : PedalBalanceSource.Unknown;
        }

        public int PowerContribution { get; }
        public PedalBalanceSource Source { get; }
    }

    public class PowerOnlyMainDataPageValue : BaseBikePowerPageValue
    {
        private const int InvalidRawPedalPower = 0xFF;
        private const int InvalidRawCadence = 0xFF;


        public PowerOnlyMainDataPageValue(byte[] data) : base(data)
        {
            CheckPage(BikePowerPage.StandardPowerOnly0x10);
            var events = data.ToUInt8(1);

            var rawPedalPowerData = data.ToUInt8(2);
            if (rawPedalPowerData != InvalidRawPedalPower)
            {
                // Bit 7 selects the right pedal as source and the low seven bits hold the
                // contribution, so 0xA8 gives RightPedal with 40 and 0x28 gives Unknown with 40.
                var pedalBalanceSource = (rawPedalPowerData & 0x80) != 0 ? PedalBalanceSource.RightPedal : PedalBalanceSource.Unknown;
                var rawPedalPower = rawPedalPowerData & ~0x80;
                // The seven bits can reach 127, so the clamp keeps the struct's range check from
                // throwing; 0x7F becomes 100.
                PedalBalance = new PedalBalance(VTMath.Clamp(rawPedalPower, 0, 100), pedalBalanceSource);
            }

            var rawCadence = data.ToUInt8(3);
            if (rawCadence != InvalidRawCadence)
            {
                Cadence = rawCadence;
            }

            var accPower = data.ToUInt16(4);
            InstantPower = data.ToUInt16(6);
            // Accumulated power is kept raw with its event count, and AccumulatedPowerComputation
            // in BikePowerDevice turns successive values into power.
            AccumulatedPower = new AccumulatedPower(events, accPower);
        }

        public byte? Cadence { get; }
        public ushort InstantPower { get; }
        public AccumulatedPower AccumulatedPower { get; }
        public PedalBalance? PedalBalance { get; }
    }
}
