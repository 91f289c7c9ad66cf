using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using UnityEngine;

namespace Sydenor.UI.Factories
{
    /// <summary>
    /// Makes dropdowns: a white button with black text and a down arrow at its right, as high as
    /// the ButtonSize asks, whose entries look the same.
    /// </summary>
    public static class DropdownFactory
    {
        private const string ArrowIconPath = "Images/Icons/arrow-down";

        /// <summary>
        /// The size of a dropdown's arrow icon.
        /// </summary>
        public static readonly Vector2 IconSize = new Vector2(12f, 8f);

        public static UIDropdown Create(Transform parent, string name, ButtonSize size)
        {
            UIDropdown dropdown = UIRect.Create<UIDropdown>(parent, name);
            SetStyle(dropdown, size);
            dropdown.Icon = Resources.Load<Sprite>(ArrowIconPath);
            dropdown.Image.Size = IconSize;
            dropdown.Image.Color = Colors.Black;
            dropdown.IconPosition = IconPosition.Right;
            dropdown.Space = 8f;
            dropdown.SetCornerRadius(float.MaxValue);
            dropdown.OnItemAdded.AddListener(item => SetStyle(item, size));
            return dropdown;
        }

        private static void SetStyle(UIButton button, ButtonSize size)
        {
            int fontSize = size == ButtonSize.Small ? Fonts.SmallSize : size == ButtonSize.Large ? Fonts.LargeSize : Fonts.RegularSize;
            button.Height = size == ButtonSize.Small ? 32f : size == ButtonSize.Large ? 56f : 44f;
            button.Width = 160f;
            button.BackgroundColor = Colors.White;
            button.Label.Font = Fonts.GetFont(fontSize);
            button.Label.FontSize = fontSize;
            button.Label.Color = Colors.Black;
            button.LeftInset = 16f;
            button.RightInset = 16f;
        }
    }
}
