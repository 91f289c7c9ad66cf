// Stands in for the ANT USB stick library (ANT_Managed_Library): the settings of the simulated stick and its two devices, set by the Player and by tests.
using System;
using System.Collections.Generic;

namespace ANT_Managed_Library
{
    /// <summary>
    /// The simulated world of the stick: one smart trainer and one heart-rate strap in range.
    /// Setting Trainer.Power, Trainer.Cadence or HeartRate changes what they broadcast from the
    /// next message on; InRange = false takes a device away, StickPresent = false pulls the stick
    /// out (each open stick reports DeviceConnectionLost) and makes opening it fail until it is
    /// set back.
    /// </summary>
    public static class AntStandIn
    {
        private static bool stickPresent = true;

        public static bool StickPresent
        {
            get => stickPresent;
            set
            {
                stickPresent = value;
                if (!value)
                {
                    ANT_Device.StickPulledOut();
                }
            }
        }

        /// <summary>
        /// How often each device sends a page: 250 ms, 4 Hz, as ANT+ sensors do.
        /// </summary>
        public static TimeSpan MessagePeriod { get; set; } = TimeSpan.FromMilliseconds(250);

        public static SimulatedTrainer Trainer { get; } = new SimulatedTrainer();

        public static SimulatedHeartRateStrap HeartRateStrap { get; } = new SimulatedHeartRateStrap();

        public static int HeartRate
        {
            get => HeartRateStrap.HeartRate;
            set => HeartRateStrap.HeartRate = value;
        }

        internal static IEnumerable<SimulatedAntDevice> Devices => new SimulatedAntDevice[] { Trainer, HeartRateStrap };

        /// <summary>
        /// Puts the stick and both devices back to their start values.
        /// </summary>
        public static void Reset()
        {
            StickPresent = true;
            MessagePeriod = TimeSpan.FromMilliseconds(250);
            Trainer.Reset();
            HeartRateStrap.Reset();
        }
    }
}
