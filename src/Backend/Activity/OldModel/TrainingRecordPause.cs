/*
 * Holds one pause as start and duration, written under the XML type name Pause, and copies both
 * values from an activity pause.
 */
using System.Xml.Serialization;

namespace Sydenor.Backend.Activity.OldModel
{
    [XmlType("Pause")]
    public class TrainingRecordPause
    {
        public double Start { get; set; }

        public double Duration { get; set; }

        public static TrainingRecordPause FromActivityPause(ActivityPauseData apause)
        {
            return new TrainingRecordPause() { Start = apause.StartTime, Duration = apause.Duration };
        }
    }
}
