namespace Sydenor.UI.Dashboard.Enums
{
    /// <summary>
    /// Which routes the route detail shows: one of the trial length groups or the user's own
    /// route.
    /// </summary>
    public enum RouteSelectionType
    {
        TrialShort,
        TrialMedium,
        TrialLong,
        Custom
    }
}
