namespace Sydenor.UI.RemoteAnalytics.Model
{
    /// <summary>
    /// Kind of UI element an analytics event reports on.
    /// </summary>
    public enum AnalyticsComponentType
    {
        Screen,
        View,
        Rect
    }
}
