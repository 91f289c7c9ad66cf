/*
 * Turns a video quality number into a resolution badge on an image view. SetVideoQualityIcon gets
 * a resource path from GetVideoQualityIcon. With no path it hides the image; otherwise it loads
 * the sprite and shows it at half its native size.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common
{
    public static class RouteVideoQualityHelper
    {
        const string IconHD = "Images/Icons/icon-hd";
        const string Icon2k = "Images/Icons/icon-2k";
        const string Icon4k = "Images/Icons/icon-4k";

        public static void SetVideoQualityIcon(int videoQuality, UIImage videoQualityIcon)
        {
            var icon = GetVideoQualityIcon(videoQuality);

            if (icon == null)
            {
                videoQualityIcon.Hidden = true;
            }
            else
            {
                videoQualityIcon.Hidden = false;
                videoQualityIcon.Sprite = Resources.Load<Sprite>(icon);
                videoQualityIcon.Size = videoQualityIcon.NativeSize / 2;
            }
        }

        /// <summary>
        /// The thresholds are checked from the top down: 720 gives null, 1080 gives HD, 1200 or
        /// 1440 give 2k, and 2160 gives 4k.
        /// </summary>
        static string GetVideoQualityIcon(int quality)
        {
            if (quality < 1080)
            {
                return null;
            }
            if (quality > 1440)
            {
                return Icon4k;
            }

            if (quality > 1080)
            {
                return Icon2k;
            }

            return IconHD;
        }
    }
}
