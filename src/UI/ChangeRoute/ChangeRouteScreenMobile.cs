namespace Sydenor.UI.ChangeRoute
{
    /// <summary>
    /// Mobile route picker: the list scrolls by touch, so it has no scroll bar.
    /// </summary>
    public class ChangeRouteScreenMobile : ChangeRouteScreenBase
    {
        protected override void Initialize()
        {
            base.Initialize();
            Destroy(routeListView.VerticalScrollBar.gameObject);
        }
    }
}
