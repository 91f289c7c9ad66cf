/*
 * Answer options for the expected-value question. None is pinned to -1, so Fitness is 0, Races 1,
 * RouteScenery 2 and Motivation 3.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Onboarding.Model
{
    public enum ExpectedValueAnswerType
    {
        [EnumMember(Value = "None")]
        None = -1,
        
        [EnumMember(Value = "Fitness")]
        Fitness,
        
        [EnumMember(Value = "Races")]
        Races,
        
        [EnumMember(Value = "RouteScenery")]
        RouteScenery,
        
        [EnumMember(Value = "Motivation")]
        Motivation,
    }
}
