using System;
using Sydenor.Backend.Route.Video;
using PeldaRia.UI;

namespace Sydenor.UI.Video
{
    /// <summary>
    /// The UI side of the video manager's free-space check before a video download.
    /// </summary>
    public static class RouteVideoManagerExtension
    {
        /// <summary>
        /// True when the video fits or the free space is unknown (-1). Otherwise shows the
        /// free-space dialog, whose Manage button calls showVideoManager, and returns false.
        /// </summary>
        public static bool CheckFreeSpaceForVideoDownload(this RouteVideoManager videoManager, long videoSize, DialogsView dialogsView, Action showVideoManager)
        {
            long freeSpace = videoManager.GetFreeSpaceForVideoDownload();
            if (freeSpace <= -1 || freeSpace >= videoSize)
            {
                return true;
            }

            FreeSpaceVideoDownloadDialog dialog = dialogsView.ShowDialog<FreeSpaceVideoDownloadDialog>();
            dialog.RightButtonClickAction = showVideoManager;
            return false;
        }
    }
}
