using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.UI.Training.GhostRiders
{
    /// <summary>
    /// Ghost riders of a route training. Created with addTutorialRidersOnStart false (the
    /// tutorial), it adds none until AddTutorialRiders is called; from then on, or from the start
    /// otherwise, it keeps GhostRidersCount riders around the main rider.
    /// </summary>
    public class RouteGhostRidersController : BaseGhostRidersController
    {
        private bool ridersEnabled;

        /// <summary>
        /// Null when the training is not a RouteTraining.
        /// </summary>
        private RouteTraining Training => training as RouteTraining;

        protected override BaseRouteRider MainRider => Training?.MainRider;

        public RouteGhostRidersController(ITraining training, bool addTutorialRidersOnStart) : base(training, true)
        {
            ridersEnabled = addTutorialRidersOnStart;
        }

        public void AddTutorialRiders()
        {
            ridersEnabled = true;
        }

        protected override void UpdateGhostRidersCount()
        {
            if (!ridersEnabled)
                return;
            base.UpdateGhostRidersCount();
        }

        protected override void AddGhostRider(GhostRider rider)
        {
            Training.AddGhostRider(rider);
        }

        protected override void RemoveGhostRider(int riderId)
        {
            Training.RemoveGhostRider(riderId);
        }
    }
}
