/*
 * Extends IRider with position on a trajectory: route and lap distance, jersey, finish state and
 * time, a reset to the start, multi-lap setup, and hiding from list views.
 */
using PeldaRia.Trajectories;

namespace Sydenor.Backend.Training.Riders
{
    public interface IRouteRider : IRider
    {
        Trajectory Route { get; }
        double RouteDistance { get; set; }

        double LapDistance { get; }

        int JerseyId { get; }

        bool IsAtFinish { get; }
        double FinishTime { get; }

        void BackToStart();

        void SetMultiLap(int lapCount, double lapLength);

        bool HiddenInRiderListViews { get; set; }

    }
}
