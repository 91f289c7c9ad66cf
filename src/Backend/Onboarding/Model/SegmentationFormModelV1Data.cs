/*
 * Plain data holder for the three version-1 segmentation answers, each stored as a string.
 * DataMember names give each field a lowercase-first wire name.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Onboarding.Model
{
    public class SegmentationFormModelV1Data
    {
        [DataMember(Name = "sport")]
        public string Sport { get; set; }

        [DataMember(Name = "timeSpentPerWeek")]
        public string TimeSpentPerWeek { get; set; }

        [DataMember(Name = "expectedValue")]
        public string ExpectedValue { get; set; }
    }
}
