/*
 * Builds the standard buttons in two families. The outer public Create methods differ only in
 * their background and text colours and all lead to the private Create, which makes a UIButton and
 * calls Style. Style sets the height and font from the ButtonSize, insets of half the height and
 * the corner radius from the ButtonStyle, and sets the width from the content last. The
 * specialised builders reuse Style on other button types and add borders, icon sizes or a
 * countdown afterwards. The nested Workouts class has its own Create and SetStyle, with different
 * heights, a fixed font and its own radii.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Training.Dialog;
using Sydenor.UI.Workout.Common;
using UnityEngine;

namespace Sydenor.UI.Factories
{
    /// <summary>
    /// Makes buttons: a coloured background, a text in the colour that reads on it and an optional
    /// icon, as high as the ButtonSize asks, with slightly rounded corners (ButtonStyle.Plain) or fully
    /// rounded ends (ButtonStyle.Round), and as wide as their content (at least as wide as high).
    /// </summary>
    public static class ButtonFactory
    {
        /// <summary>
        /// Every icon starts at 24 by 24; CreateSocials sets its own size after styling.
        /// </summary>
        private const float IconSize = 24f;

        /// <summary>
        /// Radius for ButtonStyle.Plain; Round passes float.MaxValue instead.
        /// </summary>
        private const float PlainCornerRadius = 4f;

        /// <summary>
        /// Gap between the icon and the text, in both families.
        /// </summary>
        private const float IconSpace = 8f;

        /// <summary>
        /// The buttons of the workout screens.
        /// </summary>
        public static class Workouts
        {
            public enum ButtonStyle
            {
                Plain
            }

            /// <summary>
            /// Each Workouts builder fixes a background and the text colour that reads on it; the
            /// text colour also tints the icon.
            /// </summary>
            public static UIButton CreateBlack(Transform parent, string text = null, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain, IconPosition iconPosition = IconPosition.Left)
            {
                return Create(parent, text, icon, Colors.Workouts.Black, Colors.Workouts.White, size, style, iconPosition);
            }

            public static UIButton CreateMalachite(Transform parent, string text = null, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain, IconPosition iconPosition = IconPosition.Left)
            {
                return Create(parent, text, icon, Colors.Workouts.Malachite, Colors.Workouts.Black, size, style, iconPosition);
            }

            public static UIButton CreateJonquil(Transform parent, string text = null, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain, IconPosition iconPosition = IconPosition.Left)
            {
                return Create(parent, text, icon, Colors.Workouts.Jonquil, Colors.Workouts.Black, size, style, iconPosition);
            }

            /// <summary>
            /// A small button of the dashboard tutorial's bubbles; with a border in the text's colour
            /// when withBorder.
            /// </summary>
            public static UIButton CreateDashboardTutorialButton(Transform parent, string text, Color backgroundColor, Color textColor, bool withBorder)
            {
                // Tutorial buttons are always small and have no icon.
                UIButton button = Create(parent, text, null, backgroundColor, textColor, ButtonSize.Small, ButtonStyle.Plain, IconPosition.Left);
                if (withBorder)
                {
                    button.BorderColor = textColor;
                    // The border is drawn 1 wide in the text colour, matching the label.
                    button.BorderWidth = 1f;
                }
                return button;
            }

            /// <summary>
            /// Sizes the button and its text (Roboto, 56 high, or 40 when small), rounds its corners
            /// and puts its icon on the given side.
            /// </summary>
            public static void SetStyle(UIButton button, ButtonStyle style, ButtonSize size, IconPosition iconPosition)
            {
                // Only Small changes anything: 40 high with 16 insets, an 8 radius and the smaller
                // font; every other size gives 56, 24 and 16.
                bool small = size == ButtonSize.Small;
                button.Height = small ? 40f : 56f;
                button.Label.Font = Fonts.Workouts.Roboto700;
                button.Label.FontSize = small ? Fonts.Workouts.Size14 : Fonts.Workouts.Size16;
                button.Image.Size = new Vector2(IconSize, IconSize);
                button.IconPosition = iconPosition;
                button.Space = IconSpace;
                button.LeftInset = small ? 16f : 24f;
                button.RightInset = button.LeftInset;
                // A button with no content is at least square: 40 by 40 when small, otherwise 56
                // by 56.
                button.MinWidth = button.Height;
                button.SetCornerRadius(small ? 8f : 16f);
                // Measured last, after the font, icon size and insets; Create sets Text and Icon
                // before calling this, so the width includes them.
                button.SetPreferredWidth();
            }

            private static UIButton Create(Transform parent, string text, Sprite icon, Color backgroundColor, Color textColor, ButtonSize size, ButtonStyle style, IconPosition iconPosition)
            {
                UIButton button = UIRect.Create<UIButton>(parent);
                button.BackgroundColor = backgroundColor;
                button.Label.Color = textColor;
                button.Image.Color = textColor;
                // Null text becomes empty so the label always holds a string.
                button.Text = text ?? string.Empty;
                button.Icon = icon;
                SetStyle(button, style, size, iconPosition);
                return button;
            }
        }

        /// <summary>
        /// A button with no background: white text.
        /// </summary>
        public static UIButton Create(Transform parent, string text = null, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            return Create(parent, text, icon, Colors.Clear, Colors.White, size, style);
        }

        public static UIButton CreateWhite(Transform parent, string text = null, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            return Create(parent, text, icon, Colors.White, Colors.Black, size, style);
        }

        public static UIButton CreateBlack(Transform parent, string text = null, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            return Create(parent, text, icon, Colors.Black, Colors.White, size, style);
        }

        public static UIButton CreateBlack25(Transform parent, string text = null, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            return Create(parent, text, icon, Colors.Black25, Colors.White, size, style);
        }

        public static UIButton CreateWhite25(Transform parent, string text = null, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            return Create(parent, text, icon, Colors.White25, Colors.White, size, style);
        }

        public static UIButton CreateBlue(Transform parent, string text = null, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            return Create(parent, text, icon, Colors.Blue, Colors.White, size, style);
        }

        public static UIButton CreateGreen(Transform parent, string text = null, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            return Create(parent, text, icon, Colors.Green, Colors.White, size, style);
        }

        public static UIButton CreateOrange(Transform parent, string text = null, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            return Create(parent, text, icon, Colors.Orange, Colors.White, size, style);
        }

        public static UIButton CreateYellow(Transform parent, string text = null, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            return Create(parent, text, icon, Colors.Yellow, Colors.Black, size, style);
        }

        /// <summary>
        /// Always plain size and style, with no icon.
        /// </summary>
        public static UIButton CreateDarkGray(Transform parent, string text = null)
        {
            return Create(parent, text, null, Colors.DarkGray, Colors.White, ButtonSize.Plain, ButtonStyle.Plain);
        }

        public static UIButton CreateTransparent(Transform parent, string text = null, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            return Create(parent, text, icon, Colors.Clear, Colors.White, size, style);
        }

        /// <summary>
        /// A round button showing only an icon, 48 units across, on a faint white background.
        /// </summary>
        public static UIIconButton CreateIconButton(Transform parent, Sprite icon)
        {
            UIIconButton button = UIRect.Create<UIIconButton>(parent);
            // Style gives it the Large height of 56 and a width from its icon; the size set next
            // replaces both with 48 by 48.
            Style(button, null, icon, Colors.Workouts.White8, Colors.White, ButtonSize.Large, ButtonStyle.Round);
            button.Size = new Vector2(48f, 48f);
            return button;
        }

        /// <summary>
        /// The onboarding screens' second choice: white text on no background, in a white border.
        /// </summary>
        public static UIButton CreateOnBoardingSecondary(Transform parent, string text, string name)
        {
            // The 2-wide white border is added after Style, which knows nothing of borders.
            UIButton button = Create(parent, text, null, Colors.Clear, Colors.White, ButtonSize.Plain, ButtonStyle.Round);
            button.name = name;
            button.BorderColor = Colors.White;
            button.BorderWidth = 2f;
            return button;
        }

        /// <summary>
        /// A round sign-in button showing only the service's icon at iconSize, in a border.
        /// </summary>
        public static UIButton CreateSocials(Transform parent, Color textColor, Color backgroundColor, Color borderColor, Color iconColor, int borderWidth, Sprite icon, Vector2 iconSize)
        {
            // With no text, the width comes from the icon; the icon's colour and size change after
            // Style, so the width is measured again.
            UIButton button = Create(parent, null, icon, backgroundColor, textColor, ButtonSize.Plain, ButtonStyle.Round);
            button.BorderColor = borderColor;
            button.BorderWidth = borderWidth;
            button.Image.Color = iconColor;
            button.Image.Size = iconSize;
            button.SetPreferredWidth();
            return button;
        }

        /// <summary>
        /// A button drawn with a border of borderWidth; with no colours given, white text and border
        /// on no background.
        /// </summary>
        public static UIButtonWithBorder CreateWithBorder(Transform parent, string text)
        {
            // Defaults to white text and border on no background, 2 wide, plain size and round
            // style.
            return CreateWithBorder(parent, text, Colors.Clear, Colors.White, Colors.White);
        }

        public static UIButtonWithBorder CreateWithBorder(Transform parent, string text, Color backgroundColor, Color textColor, Color borderColor, int borderWidth = 2, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Round)
        {
            UIButtonWithBorder button = UIRect.Create<UIButtonWithBorder>(parent);
            Style(button, text, null, backgroundColor, textColor, size, style);
            button.BorderColor = borderColor;
            // UIButtonWithBorder takes its width through BorderSize, not the BorderWidth the other
            // builders set.
            button.BorderSize = borderWidth;
            return button;
        }

        /// <summary>
        /// A round button with white text and a countdown of countdownDuration seconds, after which
        /// it calls its TimedAction once.
        /// </summary>
        public static TimeoutButton CreateTimeoutButton(Transform parent, string text, int countdownDuration, Color backgroundColor)
        {
            TimeoutButton button = UIRect.Create<TimeoutButton>(parent);
            Style(button, text, null, backgroundColor, Colors.White, ButtonSize.Plain, ButtonStyle.Round);
            button.CountdownDuration = countdownDuration;
            return button;
        }

        private static UIButton Create(Transform parent, string text, Sprite icon, Color backgroundColor, Color textColor, ButtonSize size, ButtonStyle style)
        {
            UIButton button = UIRect.Create<UIButton>(parent);
            Style(button, text, icon, backgroundColor, textColor, size, style);
            return button;
        }

        private static void Style(UIButton button, string text, Sprite icon, Color backgroundColor, Color textColor, ButtonSize size, ButtonStyle style)
        {
            // Small maps to Fonts.SmallSize and 32 high and Large to Fonts.LargeSize and 56 high;
            // any other size, Plain included, gives the regular font and 44.
            int fontSize = size == ButtonSize.Small ? Fonts.SmallSize : size == ButtonSize.Large ? Fonts.LargeSize : Fonts.RegularSize;
            button.Height = size == ButtonSize.Small ? 32f : size == ButtonSize.Large ? 56f : 44f;
            button.BackgroundColor = backgroundColor;
            // The font face is looked up by size, so each size can use its own face.
            button.Label.Font = Fonts.GetFont(fontSize);
            button.Label.FontSize = fontSize;
            button.Label.Color = textColor;
            button.Image.Color = textColor;
            button.Image.Size = new Vector2(IconSize, IconSize);
            button.Space = IconSpace;
            // Insets are half the height: 22 on each side for a 44-high button and 16 for a small
            // one.
            button.LeftInset = button.Height / 2f;
            button.RightInset = button.Height / 2f;
            button.MinWidth = button.Height;
            // Round asks for the largest radius so the ends are fully rounded; Plain uses 4.
            button.SetCornerRadius(style == ButtonStyle.Round ? float.MaxValue : PlainCornerRadius);
            button.Text = text ?? string.Empty;
            button.Icon = icon;
            // Trims the label to the new text before the width is measured.
            button.Label.TrimSize();
            // A button with neither text nor icon becomes square, for example 44 by 44; otherwise
            // its width follows the content, and MinWidth keeps it at least as wide as it is high.
            if (string.IsNullOrEmpty(text) && icon == null)
            {
                button.Width = button.Height;
            }
            else
            {
                button.SetPreferredWidth();
            }
        }
    }
}
