/*
 * Holds one lap as a name with start and end times and distances, written as XML attributes;
 * length and distance are derived and not stored.
 */
using System.Xml.Serialization;

namespace Sydenor.Backend.Activity.OldModel
{
    public class TrainingRecordSection
    {
        private string name;
        private double startTime;
        private double endTime;
        private double distS;
        private double distE;


        /// <summary>
        /// Derived as end minus start; e.g. DistanceStart 1200 and DistanceEnd 3500 give 2300.
        /// Nothing keeps end above start, so this can be negative.
        /// </summary>
        [XmlIgnore]
        public double Distance
        {
            get { return this.distE - this.distS; }
        }

        /// <summary>
        /// Distances are stored without clamping, unlike the times.
        /// </summary>
        [XmlAttribute]
        public double DistanceStart
        {
            get{ return this.distS; }
            set { this.distS = value; }
        }

        [XmlAttribute]
        public double DistanceEnd
        {
            get { return this.distE; }
            set { this.distE = value; }
        }

        [XmlAttribute]
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        [XmlAttribute]
        public double Start
        {
            get { return this.startTime; }
            set
            {
                // Negative times are clamped to 0; e.g. Start -2 with End 10 gives a TimeLength of
                // 10.
                if (value < 0)
                {
                    this.startTime = 0;
                    return;
                }

                this.startTime = value;
            }
        }

        [XmlAttribute]
        public double End
        {
            get { return this.endTime; }
            set
            {
                if (value < 0)
                {
                    this.endTime = 0;
                    return;
                }

                this.endTime = value;
            }
        }

        [XmlIgnore]
        public double TimeLength
        {
            get
            {
                return this.endTime - this.startTime;
            }
        }

        /// <summary>
        /// Setter order in the initializer doesn't matter because the setters don't depend on each
        /// other.
        /// </summary>
        public static TrainingRecordSection FromActivityLap(Sydenor.Backend.Training.TrainingData.ActivityLapData lap)
        {
            return new TrainingRecordSection { 
                Name = lap.Name, DistanceEnd = lap.EndDistance, DistanceStart = lap.StartDistance, End = lap.EndTime, Start = lap.StartTime
            };
        }
    }
}
