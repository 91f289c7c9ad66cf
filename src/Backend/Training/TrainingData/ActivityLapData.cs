using System;

namespace Sydenor.Backend.Training.TrainingData
{
    /// <summary>
    /// A lap of the older activity model: moving-time offsets in seconds and route distances in
    /// metres.
    /// </summary>
    [Serializable]
    public class ActivityLapData
    {
        public string Name;
        public double StartTime;
        public double EndTime;
        public double StartDistance;
        public double EndDistance;

        public ActivityLapData(string name, double startTime, double endTime, double startDistance, double endDistance)
        {
            Name = name;
            StartTime = startTime;
            EndTime = endTime;
            StartDistance = startDistance;
            EndDistance = endDistance;
        }

        public ActivityLapData()
        {
        }
    }
}
