/*
 * Mobile route detail layout. It reuses the desktop view, fixes the background image at 230 units
 * tall and moves the download progress bar into that image.
 */
namespace Sydenor.UI.Dashboard.RouteDetail
{
    public class RouteDetailViewMobile : RouteDetailViewDesktop
    {
        protected override void Initialize()
        {
            base.Initialize();

            videoDownloadProgressBar.Parent = backgroundImageView.transform;
            
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            backgroundImageView.Height = 230;

            routeVideo.Layout(0, 1, 0, 1, 23, 0, 0, 18);
            // The bar's bottom sits on the image's bottom edge. For example, a 6-unit bar gets Top
            // = 230 - 6 = 224.
            videoDownloadProgressBar.Top = backgroundImageView.Height - videoDownloadProgressBar.Height;
            
        }
    }
}
