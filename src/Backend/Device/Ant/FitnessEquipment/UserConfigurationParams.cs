/*
 * Holds the user weight, bike weight, wheel diameter and gear ratio sent to the trainer, and
 * converts them to and from a 7-byte payload. Each field has its own resolution and invalid
 * marker. The bike weight is split across two bytes, and it shares byte 3 with the wheel-diameter
 * fine offset. The hash covers all four public values.
 */
using System;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public class UserConfigurationParams : BaseParams
    {
        private const double UserWeightMin = 0;
        private const double UserWeightMax = 655.34; // kg
        private const double UserWeightResolution = 0.01; // kg
        /// <summary>
        /// Raw values that mean "not set" for each field; gear ratio uses 0 for this.
        /// </summary>
        private const ushort UserWeightInvalidValue = 0xFFFF;
        private const double BikeWeightMin = 0;
        private const double BikeWeightMax = 50; // kg
        private const double BikeWeightResolution = 0.05; // kg
        /// <summary>
        /// 12-bit marker, because the bike weight field is 12 bits wide.
        /// </summary>
        private const ushort BikeWeightInvalidValue = 0xFFF;
        private const double WheelDiameterMin = 0; // m
        private const double WheelDiameterMax = 2.54; // m
        private const double WheelDiameterResolution = 0.01; // m
        private const byte WheelDiameterInvalidValue = 0xFF;
        private const byte WheelDiameterOffsetMin = 0;
        private const byte WheelDiameterOffsetMax = 10;
        private const double WheelDiameterOffsetResolution = WheelDiameterResolution / 10.0; // m
        /// <summary>
        /// Offset nibble value that means no fine offset; it is also written when the diameter is
        /// invalid.
        /// </summary>
        private const byte WheelDiameterNoOffset = 0xF;
        private const double GearRatioMin = 0.03;
        private const double GearRatioMax = 7.65;
        private const double GearRatioResolution = 0.03;
        private const byte GearRatioInvalidValue = 0x00;

        /// <summary>
        /// A false flag makes the matching public property null and selects the invalid marker in
        /// GenerateBytes.
        /// </summary>
        private readonly bool wheelDiameterValid;
        private readonly double wheelDiameter; // m
        private readonly bool userWeightValid;
        private readonly double userWeight; // kg
        private readonly bool bikeWeightValid;
        private readonly double bikeWeight; // kg

        public double? UserWeight => userWeightValid ? userWeight : (double?)null;

        public double? BikeWeight => bikeWeightValid ? bikeWeight : (double?)null;

        public double? WheelDiameter => wheelDiameterValid ? wheelDiameter : (double?)null;

        public double GearRatio { get; }

        /// <summary>
        /// The diameter is derived from the circumference: 2.105 m / π is about 0.670 m.
        /// </summary>
        public UserConfigurationParams(IDeviceEnvironment environment, double? gearRatio = default(double?)) : this(environment.UserWeight, environment.BikeWeight,
            environment.WheelCircumference / Math.PI, gearRatio)
        {
            
        }

        /// <summary>
        /// Both weights are always valid after this constructor. The diameter is valid only when
        /// given, and an absent gear ratio becomes 0, the invalid marker.
        /// </summary>
        public UserConfigurationParams(double userWeight, double bikeWeight, double? wheelDiameter = default(double?), double? gearRatio = default(double?))
        {
            userWeightValid = true;
            this.userWeight = userWeight.Clamp(UserWeightMin, UserWeightMax);
            bikeWeightValid = true;
            this.bikeWeight = bikeWeight.Clamp(BikeWeightMin, BikeWeightMax);

            if (wheelDiameter.HasValue)
            {
                wheelDiameterValid = true;
                this.wheelDiameter = wheelDiameter.Value.Clamp(WheelDiameterMin, WheelDiameterMax);
            }

            GearRatio = gearRatio?.Clamp(GearRatioMin, GearRatioMax) ?? 0;
        }

        /// <summary>
        /// Layout read here: bytes 0–1 user weight, byte 3 offset in its low nibble and the low 4
        /// bike-weight bits in its high nibble, byte 4 the upper 8 bike-weight bits, byte 5
        /// diameter, byte 6 gear ratio.
        /// </summary>
        public UserConfigurationParams(byte[] data) : base(data, 7)
        {
            var userWeightRaw = data.ToUInt16(0);
            var bikeWeightRawLsb = data.ToUInt8(3);
            var wheelDiameterOffset = bikeWeightRawLsb & 0xF;
            var bikeWeightRawLsn = (bikeWeightRawLsb & 0xF0) >> 4;
            var bikeWeightRawMsb = data.ToUInt8(4);
            var wheelDiameterRaw = data.ToUInt8(5);
            var gearRatioRaw = data.ToUInt8(6);

            if (userWeightRaw == UserWeightInvalidValue)
            {
                userWeightValid = false;
            }
            else
            {
                userWeightValid = true;
                userWeight = userWeightRaw * UserWeightResolution;
            }

            // userWeightRaw is reused to hold the 12-bit bike weight: low nibble 8 and high byte
            // 12 give 8 + 192 = 200, which is 10 kg.
            userWeightRaw = (ushort)(bikeWeightRawLsn + (bikeWeightRawMsb << 4));
            if (userWeightRaw == BikeWeightInvalidValue)
            {
                bikeWeightValid = false;
            }
            else
            {
                bikeWeightValid = true;
                bikeWeight = userWeightRaw * BikeWeightResolution;
            }

            wheelDiameterValid = wheelDiameterRaw != WheelDiameterInvalidValue;
            if (wheelDiameterValid)
            {
                // The fine offset adds thousandths of a metre: raw 67 with offset 5 gives 0.67 +
                // 0.005 = 0.675 m; offset 0xF adds nothing.
                var wheelDiameterOffsetValue = wheelDiameterOffset == WheelDiameterNoOffset
                    ? 0
                    : wheelDiameterOffset * WheelDiameterOffsetResolution;
                wheelDiameter = wheelDiameterRaw * WheelDiameterResolution + wheelDiameterOffsetValue;
            }

            // A raw 0 reads as gear ratio 0, the same value the other constructors use for "not
            // given", so an unset ratio survives a round trip.
            GearRatio = gearRatioRaw == GearRatioInvalidValue ? 0 : gearRatioRaw * GearRatioResolution;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = UserWeight.GetHashCode();
                hashCode = (hashCode * 397) ^ BikeWeight.GetHashCode();
                hashCode = (hashCode * 397) ^ WheelDiameter.GetHashCode();
                hashCode = (hashCode * 397) ^ GearRatio.GetHashCode();
                return hashCode;
            }
        }

        protected override byte[] GenerateBytes()
        {
            int bikeWeightRaw;
            if (bikeWeightValid)
            {
                // Truncated to 0.05 kg steps: 10 kg gives 200 (0xC8).
                bikeWeightRaw = (int)(bikeWeight / BikeWeightResolution);
            }
            else
            {
                bikeWeightRaw = BikeWeightInvalidValue;
            }

            // The 12-bit bike weight is split into its low nibble and its upper 8 bits: 0xC8 gives
            // 8 and 0xC.
            var bikeWeightLw = bikeWeightRaw & 0xF;
            var bikeWeightMsb = (bikeWeightRaw & 0xFF0) >> 4;

            // From here bikeWeightRaw holds the user weight in 0.01 kg steps, such as 75 kg as
            // 7500, and it is the first value written.
            if (userWeightValid)
            {
                bikeWeightRaw = (ushort)(userWeight / UserWeightResolution);
            }
            else
            {
                bikeWeightRaw = UserWeightInvalidValue;
            }

            int wheelDiameterRaw, wheelDiameterOffset;
            if (wheelDiameterValid)
            {
                // The byte cast truncates the whole hundredths; the remainder, in thousandths,
                // becomes the offset.
                wheelDiameterRaw = (byte)(wheelDiameter / WheelDiameterResolution);
                wheelDiameterOffset = (int)((wheelDiameter - wheelDiameterRaw * WheelDiameterResolution) /
                                            WheelDiameterOffsetResolution);
                // Clamping to 0–10 and masking with 0xF keeps the offset inside the low nibble it
                // shares with the bike weight bits.
                wheelDiameterOffset = (byte)((((byte)WheelDiameterNoOffset) & (byte)wheelDiameterOffset.Clamp(WheelDiameterOffsetMin, WheelDiameterOffsetMax)));
            }
            else
            {
                wheelDiameterRaw = WheelDiameterInvalidValue;
                wheelDiameterOffset = WheelDiameterNoOffset;
            }

            // GearRatio 0 encodes as raw 0, the invalid marker; 2.4 gives 80.
            var gearRatioRaw = GearRatio / GearRatioResolution;

            var writer = new MemoryStreamWriter();

            writer.Write((ushort)bikeWeightRaw);
            writer.Write((byte)0xFF);
            // Byte 3 combines the two fields: offset 5 with bike-weight low nibble 8 gives 0x85.
            writer.Write((byte)(wheelDiameterOffset + (bikeWeightLw << 4)));
            writer.Write((byte)bikeWeightMsb);
            writer.Write((byte)wheelDiameterRaw);
            writer.Write((byte)gearRatioRaw);

            return writer.GetBytes();
        }
    }
}
