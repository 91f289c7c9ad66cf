/*
 * Builds a UIImageLabel under a parent: a sprite and then text of one size in white. Each overload
 * fills in the missing sprite, text or font and ends in the last one.
 */
using PeldaRia.UI;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Factories
{
    /// <summary>
    /// Makes image labels: an icon as high as the text, then white text of the given size.
    /// </summary>
    public static class ImageLabelFactory
    {
        /// <summary>
        /// Gap between the icon and the text.
        /// </summary>
        private const float Space = 5f;

        public static UIImageLabel Create(Transform parent, int fontSize, TMP_FontAsset font)
        {
            // No sprite and no text yet; callers set them later.
            return Create(parent, null, null, fontSize, font);
        }

        public static UIImageLabel Create(Transform parent, int fontSize, FontTypeFace fontTypeFace = FontTypeFace.Proportional)
        {
            return Create(parent, null, null, fontSize, Fonts.GetFont(fontSize, fontTypeFace));
        }

        public static UIImageLabel Create(Transform parent, Sprite sprite, string text, int fontSize, FontTypeFace fontTypeFace = FontTypeFace.Proportional)
        {
            return Create(parent, sprite, text, fontSize, Fonts.GetFont(fontSize, fontTypeFace));
        }

        public static UIImageLabel Create(Transform parent, Sprite sprite, string text, int fontSize, TMP_FontAsset font)
        {
            UIImageLabel imageLabel = UIRect.Create<UIImageLabel>(parent);
            imageLabel.Sprite = sprite;
            // The icon is square with a side equal to the font size, so a size-16 label gets a
            // 16×16 icon and matches the text height.
            imageLabel.Image.Size = new Vector2(fontSize, fontSize);
            imageLabel.Space = Space;
            imageLabel.Label.Font = font;
            imageLabel.Label.FontSize = fontSize;
            imageLabel.Label.Color = Colors.White;
            // A null text becomes empty rather than being passed on.
            imageLabel.Text = text ?? string.Empty;
            return imageLabel;
        }
    }
}
