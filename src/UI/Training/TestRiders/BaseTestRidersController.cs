/*
 * Holds a base controller and two concrete controllers for test riders in a route or a workout
 * training. TestRidersAllowed returns false, so the base constructor and Update throw
 * InvalidOperationException. The two subclasses differ only in the training type they cast to, and
 * both forward AddRider and RemoveRider to that training.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User.Settings;
using PeldaRia.Trajectories;
using Random = System.Random;


namespace Sydenor.UI.Training.TestRiders
{
    public abstract class BaseTestRidersController
    {
        /// <summary>
        /// Returns a constant false; the guards in the constructor and in Update both depend on it.
        /// </summary>
        public static bool TestRidersAllowed
        {
            get
            {
                return false;
            }
        }


        private readonly List<TestRider> testRiders = new();
        private Queue<TestRider> testRidersToAdd = new();
        private DateTime lastRiderAdded = DateTime.MinValue;
        private readonly TimeSpan riderAddDelay = TimeSpan.FromSeconds(2);

        protected readonly ITraining training;
        protected Backend.User.Settings.UserSettingsData userSettings;

        protected abstract Trajectory Route { get; }

        private readonly Random rng = new();

        public BaseTestRidersController(ITraining training, Backend.User.Settings.UserSettingsData userSettings)
        {
            if (!TestRidersAllowed)
                throw new InvalidOperationException("TestRidersController isn't allowed to exist outside DEBUG!");
            this.training = training;
        }

        public virtual void Update(Backend.User.Settings.UserSettingsData userSettings)
        {
            if (!TestRidersAllowed)
                throw new InvalidOperationException("TestRidersController isn't allowed to exist outside DEBUG!");
            var _ = Route;
        }

        protected abstract void AddRider(TestRider rider);
        protected abstract void RemoveRider(int riderId);

        /// <summary>
        /// Fallback weight of 80, used by the subclasses when they cannot reach a main rider.
        /// </summary>
        protected virtual double MainRiderWeight => 80;
        
    }

    public class RouteTestRidersController : BaseTestRidersController
    {

        /// <summary>
        /// The as-cast yields null when the training is of another type. MainRiderWeight and Route
        /// then fall back through their null-conditional chains.
        /// </summary>
        private RouteTraining Training => training as RouteTraining;
        protected override double MainRiderWeight => Training?.MainRider?.Weight ?? base.MainRiderWeight;

        protected override Trajectory Route => Training?.Route;


        public RouteTestRidersController(ITraining training, UserSettingsData userSettings) : base(training, userSettings)
        {
        }

        /// <summary>
        /// Uses Training without a null check, so this needs the training passed in to be a
        /// RouteTraining.
        /// </summary>
        protected override void AddRider(TestRider rider)
        {
            Training.AddTestRider(rider);
        }

        protected override void RemoveRider(int riderId)
        {
            Training.RemoveTestRider(riderId);
        }
    }

    public class WorkoutTestRidersController : BaseTestRidersController
    {

        /// <summary>
        /// Same pattern as the route controller, cast to WorkoutTraining instead.
        /// </summary>
        private WorkoutTraining Training => training as WorkoutTraining;
        protected override double MainRiderWeight => Training?.MainRider?.Weight ?? base.MainRiderWeight;

        protected override Trajectory Route => Training?.Route;

        public WorkoutTestRidersController(ITraining training, UserSettingsData userSettings) : base(training, userSettings)
        {
        }

        protected override void AddRider(TestRider rider)
        {
            Training.AddTestRider(rider);
        }

        protected override void RemoveRider(int riderId)
        {
            Training.RemoveTestRider(riderId);
        }
    }
}
