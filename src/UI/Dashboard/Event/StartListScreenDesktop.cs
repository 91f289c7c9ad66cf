/*
 * Desktop start list screen that builds the desktop title view and gives remote and keyboard
 * navigation one stop, the title's close button.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard.Event
{
    /// <summary>
    /// Desktop start list: remote and keyboard navigation reach the close button.
    /// </summary>
    public class StartListScreenDesktop : StartListScreenBase
    {
        private UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();

            navigation = AddComponent<UINavigation>();
            navigation.AnimateTransition = false;
            // The close button is the only node, so it is also the default selection.
            navigation.Default = navigation.Add(titleView.CloseButton.ButtonComponent);
            navigation.UpdateTopology();
        }

        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewDesktop>(transform);
        }
    }
}
