/*
 * Three segmentation question kinds: sport, weekly time spent, and expected value.
 */
namespace Sydenor.Backend.Onboarding.Model
{
    public enum SegmentationQuestionType
    {
        Sport,
        TimeSpentPerWeek,
        ExpectedValue
    }
}
