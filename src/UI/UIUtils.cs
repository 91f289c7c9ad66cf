/*
 * Static helpers for UI sizing and links. They give reference screen heights per platform and
 * orientation, the scale from those virtual units to pixels, cover-style image sizing and a
 * safe-area offset. They also open a URL, or show it in a dialog where an external browser may not
 * be used.
 */
using System;
using Sydenor.Backend.Settings;
using Sydenor.UI.Dialog;
using PeldaRia.Configurations;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.UI {
    public static class UIUtils {
        public enum ScreenOrientation {
	        Portrait,
	        Landscape
        }

        public static float DefaultHeight => ScreenHeight(ScreenOrientation.Landscape);
        public static float PortraitHeight => ScreenHeight(ScreenOrientation.Portrait);

        /// <summary>
        /// Useful when we selecting size in Inspector and need to set other component to the same size.
        /// </summary>
        /// <returns>Height in virtual coordinates (not pixel).</returns>
        public static float ScreenHeight(ScreenOrientation orientation) {
	        // Desktop uses 576 (landscape) or 667 (portrait); every other platform type uses 768
	        // or 1024.
	        return UIScreenUtil.Platform() == PlatformType.Desktop
		        ? orientation == ScreenOrientation.Landscape ? 576 : 667
		        : orientation == ScreenOrientation.Landscape ? 768 : 1024;
        }

        /// <param name="globalUIScale">Slider "proportional size" in inspector (1 default).</param>
        /// <returns>Virtual unit to pixels.</returns>
        public static float GetScale(float globalUIScale) {
            // Always measured against the landscape height: on desktop with a 1080-pixel screen
            // and scale 1 this gives 1080 / 576 = 1.875 pixels per unit.
            return Screen.height / DefaultHeight * globalUIScale;
        }
        
        public static string GetAvatarUrl(int userId) {
            string url = $"https://cdn.avatars.example/useravatar/{userId}/avatar_mobile.jpg";
            return url;
        }
        
        public static void SetImageSizeToFill(UIRawImage image, float targetWidth, float targetHeight) {
            // Sizes the image to cover the target box with its aspect ratio kept, so one side
            // matches and the other overflows; the texture has to be set. Example: a 1920x1080
            // texture (ratio 1.78) in a 400x300 box (ratio 1.33) becomes 533x300.
            float imageRatio = (float) image.Texture.width / image.Texture.height;
            float containerRatio = targetWidth / targetHeight;
            if (imageRatio > containerRatio)
                image.Size = new Vector2(targetHeight * imageRatio, targetHeight);
            else
                image.Size = new Vector2(targetWidth, targetWidth / imageRatio);
        }

        public static float GetSafeLeftOffset()
        {
	        // Non-zero only when the platform type is Desktop and the build is iOS; in every other
	        // case the left inset is 0.
	        return UIScreenUtil.Platform() == PlatformType.Desktop && BuildConfig.GetInstance().IsIOs 
		        ? Screen.safeArea.position.x 
		        : 0;
        }

        public static void NavigateUrlOrShowDialog(string url, DialogsView dialogsView)
        {
	        if (AppConfig.CanUseExternalBrowser)
	        {
		        OpenUrl(url);
	        }
	        else
	        {
		        // With no dialog host the call does nothing and the URL is not shown.
		        if (dialogsView == null) return;
		        var dialog = dialogsView.ShowDialog<EmptyInfoDialog>();
		        dialog.TitleText = I18n.Settings.Get("generalMoreInfoDialogTitle");
		        // The URL is passed, wrapped in double quotes, as the argument of the localized
		        // text.
		        dialog.DescriptionText = I18n.Settings.Get("devicesMoreInfoVisitWebDialogText", $@"""{url}""");
	        }
        }
        
        public static void OpenUrl(string url) {
	        Application.OpenURL(url);
        }
        
        public static void OpenUrl(Uri url) {
	        Application.OpenURL(url.ToString());
        }
    }
}
