// Stands in for the ANT USB stick library (ANT_Managed_Library): the smart trainer in range (ANT+ FE-C, device type 17).
using System;

namespace ANT_Managed_Library
{
    /// <summary>
    /// Broadcasts the general FE page (0x10) and the trainer page (0x19) built from Power and
    /// Cadence, with the manufacturer (0x50) and product (0x51) pages every eighth message. It
    /// answers requests for 0x36 capabilities, 0x50, 0x51 and 0x47 command status. It takes target
    /// power (0x31), wind (0x32), track resistance (0x33) and user configuration (0x37) pages; each
    /// control page is answered with one command status page. Speed follows the power over the
    /// track grade (flat in target power mode): m·dv/dt = P/v − m·g·(sin θ + Crr·cos θ) − Cw·v².
    /// </summary>
    public class SimulatedTrainer : SimulatedAntDevice
    {
        public const byte FitnessEquipmentDeviceType = 17;

        private const byte GeneralFeDataPage = 0x10;
        private const byte TrainerDataPage = 0x19;
        private const byte BasicResistancePage = 0x30;
        private const byte TargetPowerPage = 0x31;
        private const byte WindResistancePage = 0x32;
        private const byte TrackResistancePage = 0x33;
        private const byte CapabilitiesPage = 0x36;
        private const byte UserConfigurationPage = 0x37;
        private const byte CommandStatusPage = 0x47;
        private const byte ManufacturerPage = 0x50;
        private const byte ProductPage = 0x51;

        private const double Gravity = 9.81;
        private const double DefaultCrr = 0.004;
        private const double DefaultCw = 0.51;
        private const byte FeStateInUse = 3;
        private const byte TrainerEquipmentType = 25;

        private int messageIndex;
        private byte eventCount;
        private ushort accumulatedPower;
        private double elapsedSeconds;
        private double distanceMeters;
        private byte commandSequence;
        private byte lastCommandPage = 0xFF;
        private byte lastCommandStatus = 0xFF;
        private readonly byte[] lastCommandData = { 0xFF, 0xFF, 0xFF, 0xFF };

        public SimulatedTrainer() : base(12345, FitnessEquipmentDeviceType, 0x05)
        {
        }

        /// <summary>
        /// What the rider pushes, in watts; broadcast as instant and accumulated power.
        /// </summary>
        public int Power { get; set; }

        public int Cadence { get; set; }

        public ushort ManufacturerId { get; set; } = 86;
        public ushort ModelNumber { get; set; } = 7;
        public byte HwRevision { get; set; } = 3;
        public byte SwRevision { get; set; } = 21;
        public uint SerialNumber { get; set; } = 1000001;

        /// <summary>
        /// Metres per second.
        /// </summary>
        public double Speed { get; private set; }

        public TrainerMode Mode { get; private set; }

        /// <summary>
        /// Watts of the last target power page.
        /// </summary>
        public double? TargetPower { get; private set; }

        /// <summary>
        /// Percent of the last track resistance page.
        /// </summary>
        public double Grade { get; private set; }

        public double RollingResistance { get; private set; } = DefaultCrr;

        /// <summary>
        /// Wind resistance coefficient in kg/m.
        /// </summary>
        public double WindResistanceCoefficient { get; private set; } = DefaultCw;

        public double UserWeight { get; private set; } = 75;
        public double BikeWeight { get; private set; } = 10;

        /// <summary>
        /// How many control pages (0x30-0x33) the trainer accepted.
        /// </summary>
        public int CommandCount { get; private set; }

        internal override void Advance(double seconds)
        {
            elapsedSeconds += seconds;

            var mass = UserWeight + BikeWeight;
            // Target power is stored but never sets resistance here: a real FE-C trainer brakes to
            // hold it, while this stub treats the road as flat and keeps using Power.
            var angle = Math.Atan((Mode == TrainerMode.Simulation ? Grade : 0) / 100.0);
            const double step = 0.05;
            for (var t = 0.0; t < seconds; t += step)
            {
                var dt = Math.Min(step, seconds - t);
                var drive = Power / Math.Max(Speed, 1.0);
                var resistance = mass * Gravity * (Math.Sin(angle) + RollingResistance * Math.Cos(angle)) +
                                 WindResistanceCoefficient * Speed * Speed;
                Speed = Math.Max(0, Speed + (drive - resistance) / mass * dt);
            }

            distanceMeters += Speed * seconds;
        }

        internal override void ReceiveAcknowledged(byte[] data)
        {
            switch (data[0])
            {
                case TargetPowerPage:
                    TargetPower = (short)(data[6] | data[7] << 8) * 0.25;
                    Mode = TrainerMode.TargetPower;
                    Accept(data);
                    break;
                case TrackResistancePage:
                    Grade = (data[5] | data[6] << 8) * 0.01 - 200;
                    RollingResistance = data[7] == 0xFF ? DefaultCrr : data[7] * 5e-5;
                    Mode = TrainerMode.Simulation;
                    Accept(data);
                    break;
                // Only the coefficient byte is read; the wind speed and drafting factor bytes the
                // FE-C page also carries are ignored.
                case WindResistancePage:
                    WindResistanceCoefficient = data[5] == 0xFF ? DefaultCw : data[5] * 0.01;
                    Mode = TrainerMode.Simulation;
                    Accept(data);
                    break;
                // The total resistance this page carries is not read; the stub only leaves the
                // other modes, while a real FE-C trainer applies that resistance.
                case BasicResistancePage:
                    Mode = TrainerMode.None;
                    Accept(data);
                    break;
                // The wheel diameter and gear ratio fields of this FE-C page are ignored here.
                case UserConfigurationPage:
                    var userWeight = data[1] | data[2] << 8;
                    if (userWeight != 0xFFFF)
                    {
                        UserWeight = userWeight * 0.01;
                    }

                    var bikeWeight = (data[4] >> 4) | data[5] << 4;
                    if (bikeWeight != 0xFFF)
                    {
                        BikeWeight = bikeWeight * 0.05;
                    }

                    break;
                default:
                    base.ReceiveAcknowledged(data);
                    break;
            }
        }

        protected override byte[] NextBroadcastPage()
        {
            var index = messageIndex++;
            if (index % 8 == 7)
            {
                return BuildPage(index % 16 == 7 ? ManufacturerPage : ProductPage);
            }

            return BuildPage(index % 2 == 0 ? GeneralFeDataPage : TrainerDataPage);
        }

        protected override byte[] BuildPage(byte page)
        {
            switch (page)
            {
                case GeneralFeDataPage:
                {
                    var speed = (ushort)Math.Min(65534, Math.Round(Speed * 1000));
                    return new byte[]
                    {
                        GeneralFeDataPage, TrainerEquipmentType, (byte)((long)(elapsedSeconds * 4) & 0xFF),
                        (byte)((long)distanceMeters & 0xFF), (byte)(speed & 0xFF), (byte)(speed >> 8), 0xFF,
                        (byte)(FeStateInUse << 4 | 0x04)
                    };
                }
                case TrainerDataPage:
                {
                    var power = Math.Max(0, Math.Min(4094, Power));
                    unchecked
                    {
                        eventCount++;
                        accumulatedPower += (ushort)power;
                    }

                    return new byte[]
                    {
                        TrainerDataPage, eventCount, (byte)Math.Max(0, Math.Min(254, Cadence)),
                        (byte)(accumulatedPower & 0xFF), (byte)(accumulatedPower >> 8), (byte)(power & 0xFF),
                        (byte)((power >> 8) & 0x0F), (byte)(FeStateInUse << 4)
                    };
                }
                case CapabilitiesPage:
                    // Maximum resistance 2000 N; basic resistance, target power and simulation.
                    return new byte[] { CapabilitiesPage, 0xFF, 0xFF, 0xFF, 0xFF, 0xD0, 0x07, 0x07 };
                case CommandStatusPage:
                    return new byte[]
                    {
                        CommandStatusPage, lastCommandPage, commandSequence, lastCommandStatus,
                        lastCommandData[0], lastCommandData[1], lastCommandData[2], lastCommandData[3]
                    };
                case ManufacturerPage:
                    return new byte[]
                    {
                        ManufacturerPage, 0xFF, 0xFF, HwRevision, (byte)(ManufacturerId & 0xFF), (byte)(ManufacturerId >> 8),
                        (byte)(ModelNumber & 0xFF), (byte)(ModelNumber >> 8)
                    };
                case ProductPage:
                    return new byte[]
                    {
                        ProductPage, 0xFF, 0xFF, SwRevision, (byte)(SerialNumber & 0xFF), (byte)(SerialNumber >> 8 & 0xFF),
                        (byte)(SerialNumber >> 16 & 0xFF), (byte)(SerialNumber >> 24)
                    };
                default:
                    return null;
            }
        }

        public override void Reset()
        {
            lock (AntRadio.Sync)
            {
                ClearRequests();
                InRange = true;
                Power = 0;
                Cadence = 0;
                Speed = 0;
                Mode = TrainerMode.None;
                TargetPower = null;
                Grade = 0;
                RollingResistance = DefaultCrr;
                WindResistanceCoefficient = DefaultCw;
                UserWeight = 75;
                BikeWeight = 10;
                CommandCount = 0;
                lastCommandPage = 0xFF;
                lastCommandStatus = 0xFF;
                for (var i = 0; i < lastCommandData.Length; i++)
                {
                    lastCommandData[i] = 0xFF;
                }
            }
        }

        private void Accept(byte[] data)
        {
            CommandCount++;
            lastCommandPage = data[0];
            lastCommandStatus = 0;
            unchecked
            {
                commandSequence++;
            }

            lastCommandData[0] = 0xFF;
            Array.Copy(data, 5, lastCommandData, 1, 3);
            Enqueue(CommandStatusPage);
        }
    }
}
