/*
 * Sentinel finish time of double.MaxValue, which sorts after any real time.
 */
namespace Sydenor.Backend.Training.Riders
{
    public static class RouteFinishTime
    {
        public const double InvalidFinishTime = double.MaxValue;
    }
}
