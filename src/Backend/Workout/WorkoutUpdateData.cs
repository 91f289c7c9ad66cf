using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Workout
{
    /// <summary>
    /// The editable details of a workout, sent whole as JSON to replace them.
    /// </summary>
    public class WorkoutUpdateData
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "intervals")]
        public List<WorkoutIntervalData> Intervals { get; set; }

        [DataMember(Name = "instructions")]
        public List<WorkoutInstructionData> Instructions { get; set; }
    }
}
