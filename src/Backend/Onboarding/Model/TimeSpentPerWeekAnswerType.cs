/*
 * Weekly time buckets; None is -1 and the rest count up from 0 in rising order. The EnumMember
 * values repeat the member names exactly, so renaming a member leaves its serialized string
 * unchanged.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Onboarding.Model
{
    public enum TimeSpentPerWeekAnswerType
    {
        [EnumMember(Value = "None")]
        None = -1,
        [EnumMember(Value = "LessThen3Hours")]
        LessThen3Hours,
        [EnumMember(Value = "UpTo5Hours")]
        UpTo5Hours,
        [EnumMember(Value = "UpTo10Hours")]
        UpTo10Hours,
        [EnumMember(Value = "MoreThen10Hours")]
        MoreThen10Hours
    }
}
