using PeldaRia.UI;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Factories
{
    /// <summary>
    /// Makes labels: white text of the given size in the given font, or in the font Fonts.GetFont
    /// picks for the size and typeface.
    /// </summary>
    public static class LabelFactory
    {
        /// <summary>
        /// The styles of the workout screens' texts.
        /// </summary>
        public static class Workouts
        {
            public static void SetDialogTitleStyle(UILabel label)
            {
                label.Font = Fonts.Workouts.BarlowCondensed600;
                label.FontSize = Fonts.Workouts.Size40;
                label.Color = Colors.Workouts.White;
            }

            public static void SetDialogMessageStyle(UILabel label)
            {
                label.Font = Fonts.Workouts.Roboto400;
                label.FontSize = Fonts.Workouts.Size18;
                label.Color = Colors.Workouts.Light;
            }
        }

        public static UILabel Create(Transform parent, int size, TMP_FontAsset font)
        {
            return Create(parent, null, size, font);
        }

        public static UILabel Create(Transform parent, int size, FontTypeFace fontTypeFace = FontTypeFace.Proportional)
        {
            return Create(parent, null, size, Fonts.GetFont(size, fontTypeFace));
        }

        public static UILabel Create(Transform parent, string text, int fontSize, FontTypeFace fontTypeFace)
        {
            return Create(parent, text, fontSize, Fonts.GetFont(fontSize, fontTypeFace));
        }

        /// <summary>
        /// Without a font, the proportional font for the size.
        /// </summary>
        public static UILabel Create(Transform parent, string text = null, int fontSize = Fonts.RegularSize, TMP_FontAsset font = null)
        {
            UILabel label = UIRect.Create<UILabel>(parent);
            label.Font = font != null ? font : Fonts.GetFont(fontSize);
            label.FontSize = fontSize;
            label.Color = Colors.White;
            label.Text = text ?? string.Empty;
            return label;
        }
    }
}
