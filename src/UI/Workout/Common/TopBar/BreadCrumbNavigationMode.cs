namespace Sydenor.UI.Workout.Common.TopBar
{
    /// <summary>
    /// How the breadcrumb shows the screen stack: Full shows home and every screen above it,
    /// TopMost only the title of the active screen.
    /// </summary>
    public enum BreadCrumbNavigationMode
    {
        Full,
        TopMost
    }
}
