using System;

namespace Sydenor.Backend.Device.Simulator
{
    /// <summary>
    /// Values of a simulated rider: power around the seed (or the target power while one is
    /// set), a cadence, the steady speed that power gives on the slope, and a heart rate that
    /// follows the power.
    /// </summary>
    public class SimulatedRide
    {
        private const double Gravity = 9.81;
        private const double DefaultWindResistanceCoefficient = 0.51;

        private readonly IDeviceEnvironment environment;
        private double time;

        public SimulatedRide(IDeviceEnvironment environment)
        {
            this.environment = environment;
        }

        public int PowerSeed { get; set; }

        public double? TargetPower { get; set; }

        /// <summary>
        /// Fraction, 0.05 is 5 %.
        /// </summary>
        public double Slope { get; set; }

        public double WindResistanceCoefficient { get; set; } = DefaultWindResistanceCoefficient;

        public double Power { get; private set; }
        public double Cadence { get; private set; }
        public double Speed { get; private set; }
        public double HeartRate { get; private set; }

        /// <summary>
        /// Moves the ride on; the power wobbles by ±2 % over a 10 s period.
        /// </summary>
        public void Advance(double seconds)
        {
            time += seconds;
            var basePower = TargetPower ?? PowerSeed;
            Power = Math.Max(0, Math.Round(basePower * (1 + 0.02 * Math.Sin(2 * Math.PI * time / 10))));
            Cadence = Power > 0 ? 85 + 5 * Math.Sin(2 * Math.PI * time / 30) : 0;
            Speed = SteadySpeed(Power);
            HeartRate = Math.Min(190, 60 + Power * 0.35);
        }

        /// <summary>
        /// Speed in m/s at which the power just holds the rolling, climbing and air resistance.
        /// </summary>
        private double SteadySpeed(double power)
        {
            if (power <= 0)
            {
                return 0;
            }

            var mass = environment?.TotalWeight > 0 ? environment.TotalWeight : 85;
            var crr = environment?.RollingResistanceCoefficient ?? 0.004;
            var angle = Math.Atan(Slope);
            var resistance = mass * Gravity * (Math.Sin(angle) + crr * Math.Cos(angle));
            double low = 0, high = 40;
            for (var i = 0; i < 40; i++)
            {
                var v = (low + high) / 2;
                if (v * (resistance + WindResistanceCoefficient * v * v) > power)
                {
                    high = v;
                }
                else
                {
                    low = v;
                }
            }

            return (low + high) / 2;
        }
    }
}
