/*
 * Holds a best lap time and an average lap time, which are fixed at construction because both
 * setters are private.
 */
namespace Sydenor.UI.Activity.MultiLap
{
    public class MultiLapResultData
    {
        public double BestLapTime { get; private set; }
        public double AverageLapTime { get; private set; }

        public MultiLapResultData(double bestLap, double averageLap)
        {
            BestLapTime = bestLap;
            AverageLapTime = averageLap;
        }
    }
}
