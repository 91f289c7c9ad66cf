/*
 * Base for free-ride trainings that labels the activity with a phase and a title. Both the
 * activity data and the activity builder get the given name, or "Free Ride" when the name is null,
 * together with the phase passed in. Resistance is set only during warmup and cooldown.
 */
using System;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Device;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training.FreeRide {
    public abstract class FreeRideTraining : BaseTraining<FreeRideRider, IRider> {
        private const string DefaultActivityName = "Free Ride";
        private readonly string activityName;
        private readonly ActivityPhase activityType;

        protected FreeRideTraining(FreeRideRider rider, Guid trainingSessionId, ActivityPhase type, string name) :
            base(rider, trainingSessionId) {
            activityType = type;
            activityName = name;
        }

        /// <summary>
        /// A null result from the base is passed on unchanged, so callers must handle null.
        /// </summary>
        public override ActivityData CreateActivity() {
            ActivityData data = base.CreateActivity();

            if (data == null) {
                return null;
            }

            data.Name = activityName ?? DefaultActivityName;
            data.ActivityType = activityType;

            return data;
        }

        protected override ActivityDataBuilder SetUpActivityDataBuilder() {
            ActivityDataBuilder builder = base.SetUpActivityDataBuilder();

            if (builder == null) {
                return null;
            }

            builder
                .SetTitle(activityName ?? DefaultActivityName)
                .SetActivityPhase(activityType)
                .SetActivityType(ActivityTrainingTypeNew.FreeRide);

            return builder;
        }

        /// <summary>
        /// Warmup and cooldown set a fixed target slope of 0.01 through the main rider's physical
        /// model and return the controller's result. Every other phase leaves resistance alone and
        /// returns false.
        /// </summary>
        protected override bool UpdateResistanceCycling(ResistanceController controller) {
            switch (activityType) {
                case ActivityPhase.Warmup:
                case ActivityPhase.Cooldown:
                    return controller.SetTargetSlope(MainRider.PhysicalModel, 1 / 100f);
            }

            return false;
        }

        protected override bool ShouldUpdateDistance() {
            return false;
        }
    }
}
