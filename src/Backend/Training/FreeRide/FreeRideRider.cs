/*
 * Free-ride rider that turns current power into speed on flat ground for cycling, or uses the
 * running speed calculation, and integrates that speed into distance on each update. Only speed
 * and distance get sample buffers.
 */
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Training.FreeRide {
    public sealed class FreeRideRider : RealRider {
        private const double FreeRideDefaultSlope = 0;

        public FreeRideRider(RealRiderSettings settings) : base(settings) {
            InitializeSamplesBuffers();
        }

        /// <summary>
        /// Distance advances by Speed times the training-time delta, so 5 m/s over 0.2 s adds 1 m.
        /// When ShouldUpdateCurrentValues rejects the delta, speed and distance keep their previous
        /// values.
        /// </summary>
        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime) {
            base.UpdateCurrentValues(deltaTime, deltaTrainingTime);

            if (!ShouldUpdateCurrentValues(deltaTrainingTime)) {
                return;
            }

            Speed = Sport switch {
                SportProfile.Cycling => CalculateCurrentSpeedCycling(deltaTime),
                SportProfile.Running => CalculateCurrentSpeedRunning(),
                _ => 0
            };

            Distance += Speed * deltaTrainingTime;
        }

        private double CalculateCurrentSpeedCycling(double deltaTime) {
            double power = GetCurrentValue(SydenorAttribute.Power);

            // NaN or zero power sets speed to 0 at once instead of passing through the physical
            // model.
            if (double.IsNaN(power) || power == 0) {
                return 0;
            }

            return PhysicalModel.CalculateSpeed(Speed, power, FreeRideDefaultSlope, 0, deltaTime);
        }

        protected override void InitializeSamplesBuffers() {
            AddAttributeBuffer(SydenorAttribute.Speed);
            AddAttributeBuffer(SydenorAttribute.Distance);
        }
    }
}
