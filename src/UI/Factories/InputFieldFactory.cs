/*
 * Creates UIInputField views (plain or error-highlighted) and applies one shared style picked by
 * InputFieldSize and the text alignment. The nested Workouts class builds its own dark variant
 * with fixed sizes. Label and placeholder are always styled together through SetTextStyle.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Factories
{
    /// <summary>
    /// Makes input fields: black text on a white field with rounded ends, as high as the
    /// InputFieldSize asks.
    /// </summary>
    public static class InputFieldFactory
    {
        /// <summary>
        /// The input fields of the workout screens: white text on a dark surface.
        /// </summary>
        public static class Workouts
        {
            /// <summary>
            /// Fixed 56-high field with 16-unit side insets and a 16-unit corner radius; its
            /// placeholder is a fainter white than the text.
            /// </summary>
            public static UIInputField Create(Transform parent)
            {
                UIInputField inputField = UIRect.Create<UIInputField>(parent);
                inputField.Height = 56f;
                inputField.BackgroundColor = Colors.Workouts.Surface;
                inputField.SetCornerRadius(16f);
                inputField.Insets = new Insets(16f, 0f, 16f, 0f);
                SetTextStyle(inputField.Label, Fonts.Workouts.Roboto400, Fonts.Workouts.Size18, Colors.Workouts.White, TextAnchor.MiddleLeft);
                SetTextStyle(inputField.Placeholder, Fonts.Workouts.Roboto400, Fonts.Workouts.Size18, Colors.Workouts.White40, TextAnchor.MiddleLeft);
                return inputField;
            }
        }

        public static UIInputField Create(Transform parent, InputFieldSize size = InputFieldSize.Plain, TextAnchor alignment = TextAnchor.MiddleCenter)
        {
            UIInputField inputField = UIRect.Create<UIInputField>(parent);
            SetStyle(inputField, size, alignment);
            return inputField;
        }

        /// <summary>
        /// A field that can show an error (an orange border and a message below it).
        /// </summary>
        public static UIErrorHighlightedInputField CreateErrorHighlighted(Transform parent, InputFieldSize size = InputFieldSize.Plain, TextAnchor alignment = TextAnchor.MiddleCenter)
        {
            UIErrorHighlightedInputField inputField = UIRect.Create<UIErrorHighlightedInputField>(parent);
            SetStyle(inputField, size, alignment);
            return inputField;
        }

        private static void SetStyle(UIInputField inputField, InputFieldSize size, TextAnchor alignment)
        {
            // Small gives the small font in a 32-high field; every other size gives the regular
            // font in a 44-high field.
            int fontSize = size == InputFieldSize.Small ? Fonts.SmallSize : Fonts.RegularSize;
            inputField.Height = size == InputFieldSize.Small ? 32f : 44f;
            inputField.BackgroundColor = Colors.White;
            inputField.SetCornerRadius(float.MaxValue);
            // Side insets are half the height (16 for Small, 22 otherwise), which keeps the text
            // clear of the fully rounded ends.
            inputField.Insets = new Insets(inputField.Height / 2f, 0f, inputField.Height / 2f, 0f);
            SetTextStyle(inputField.Label, Fonts.GetFont(fontSize), fontSize, Colors.Black, alignment);
            SetTextStyle(inputField.Placeholder, Fonts.GetFont(fontSize), fontSize, Colors.Gray, alignment);
        }

        /// <summary>
        /// Label and placeholder get the same font, size and alignment, so the placeholder sits
        /// exactly where the typed text will appear.
        /// </summary>
        private static void SetTextStyle(UILabel label, TMP_FontAsset font, int fontSize, Color color, TextAnchor alignment)
        {
            label.Font = font;
            label.FontSize = fontSize;
            label.Color = color;
            label.Alignment = alignment;
        }
    }
}
