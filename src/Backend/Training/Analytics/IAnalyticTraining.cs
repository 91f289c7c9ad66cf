/*
 * A training that can supply its MainTrainingActivityAnalyticsData for analytics.
 */
namespace Sydenor.Backend.Training.Analytics
{
    public interface IAnalyticTraining
    {
        MainTrainingActivityAnalyticsData GetAnalyticsData();
    }
}
