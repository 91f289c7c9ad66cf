/*
 * Sport answers with None at -1, so Cycling is 0 and CyclingAndRunning is 1; EnumMember fixes each
 * serialized string.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Onboarding.Model
{
    public enum SportAnswerType
    {
        [EnumMember(Value = "None")]
        None = -1,
        [EnumMember(Value = "Cycling")]
        Cycling,
        [EnumMember(Value = "CyclingAndRunning")]
        CyclingAndRunning
    }
}
