/*
 * Panorama modes; Training is zero, so it is the default value.
 */
namespace Sydenor.Backend.AnalyticsNew.Model
{
    public enum AnalyticPanoramaModeType
    {
        Training = 0,
        Spectator
    }
}
