/*
 * Links the breadcrumb view on the same object to the scene's screen controller. It builds the
 * trail once at Start from the current screens and lays it out, and it turns breadcrumb clicks
 * into pops back to the chosen screen.
 */
using System.Linq;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public class BreadcrumbNavigationViewController : BaseViewController
    {
        private ScreensController screensController;
        private BreadcrumbNavigationView view;

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<BreadcrumbNavigationView>();
            screensController = FindObjectOfType<ScreensController>();
        }

        protected override void Start()
        {
            base.Start();

            view.CreateNavigation(screensController.Screens.Select(s => (BaseScreen)s));
            view.NeedsLayoutChildren = true;

            view.LayoutChildrenIfNeeded();
        }

        public void NavigateTo(UIScreen screen)
        {
            screensController.PopTo(screen);
        }
    }
}
