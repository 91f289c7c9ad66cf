using System;
using PeldaRia.Maths;
using Sydenor.Backend.Device;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Training.Physics
{
    /// <summary>
    /// Point-mass model of a rider on a bike: the power at the pedals drives the mass of rider and
    /// bike against air drag, rolling resistance and gravity. Slopes are fractions (0.05 is 5 %),
    /// speeds m/s, forces N. Air drag is 0.5 · Cw · v², with Cw (kg/m) as the trainers take it.
    /// </summary>
    public class RiderPhysics
    {
        public const double Gravity = 9.81;

        /// <summary>
        /// Cw of the upright position on the hoods, the one taken on climbs; the trainers' default.
        /// </summary>
        private const double UprightCw = 0.51;

        /// <summary>
        /// Cw on the flat and downhill: road bike on the drops, time trial bike on the bars.
        /// </summary>
        private const double RoadAeroCw = 0.45;
        private const double TimeTrialAeroCw = 0.38;

        /// <summary>
        /// The position changes from aero to upright between these slopes.
        /// </summary>
        private const double AeroPositionMaxSlope = 0.02;
        private const double UprightPositionMinSlope = 0.06;

        /// <summary>
        /// Drag saved at a drafting factor of 1, riding close behind another rider.
        /// </summary>
        private const double MaxDraftingDragReduction = 0.35;

        /// <summary>
        /// Below this speed the pedal force is taken at this speed, so a rider can start from
        /// standstill.
        /// </summary>
        private const double MinDriveSpeed = 1.0;

        /// <summary>
        /// Longest step of the integration, for a steady result at low frame rates.
        /// </summary>
        private const double MaxIntegrationStep = 0.1;

        private readonly BikeType bikeType;

        public RiderPhysics(double riderWeight, BikeType bikeType)
        {
            this.bikeType = bikeType;
            Mass = riderWeight + bikeType.BikeWeight();
        }

        /// <summary>
        /// Rider and bike, kilograms.
        /// </summary>
        public double Mass { get; }

        public double RollingResistanceCoefficient => DeviceEnvironment.DefaultRollingResistanceCoefficient;

        /// <summary>
        /// Cw for the position the slope calls for, lowered by drafting (factor 0 to 1).
        /// </summary>
        public double GetCw(double slope, double draftingFactor = 0)
        {
            var aeroCw = bikeType == BikeType.TimeTrial ? TimeTrialAeroCw : RoadAeroCw;
            var upright = VTMath.Clamp01(VTMath.InverseLerp(AeroPositionMaxSlope, UprightPositionMinSlope, slope));
            var cw = VTMath.Lerp(aeroCw, UprightCw, upright);
            return cw * (1 - MaxDraftingDragReduction * VTMath.Clamp01(draftingFactor));
        }

        public OpposingForce GetOpposingForce(double speed, double slope, double draftingFactor = 0)
        {
            var angle = Math.Atan(slope);
            var drag = 0.5 * GetCw(slope, draftingFactor) * speed * speed;
            var rolling = speed > 0 ? Mass * Gravity * RollingResistanceCoefficient * Math.Cos(angle) : 0;
            var gravity = Mass * Gravity * Math.Sin(angle);
            return new OpposingForce(drag, rolling, gravity);
        }

        /// <summary>
        /// Speed after deltaTime seconds from the given speed, with the power at the pedals.
        /// forceMultiplier scales the opposing forces, e.g. 0.8 in a group ride makes riding 20 %
        /// easier. Never below 0.
        /// </summary>
        public double CalculateSpeed(double speed, double power, double slope, double draftingFactor, double deltaTime,
            double forceMultiplier = 1.0)
        {
            if (double.IsNaN(speed) || speed < 0)
            {
                speed = 0;
            }

            if (double.IsNaN(power) || power < 0)
            {
                power = 0;
            }

            var remaining = Math.Max(deltaTime, 0);
            while (remaining > 0)
            {
                var step = Math.Min(remaining, MaxIntegrationStep);
                remaining -= step;

                var drive = power / Math.Max(speed, MinDriveSpeed);
                var opposing = GetOpposingForce(speed, slope, draftingFactor).Total * forceMultiplier;
                var newSpeed = speed + (drive - opposing) / Mass * step;

                // Resistance alone only brings a rider to a stop, it never drives backwards.
                speed = Math.Max(newSpeed, 0);
            }

            return speed;
        }
    }
}
