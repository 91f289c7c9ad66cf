/*
 * Builds a UIToggleBar with one text segment for each given string. Each item is styled by the
 * OnItemAdded listener, and an OnValueChanged listener recolours every text label so that only the
 * selected one is black. Both listeners must be registered before AddTextItems creates the items,
 * and the width is measured only after that.
 */
using PeldaRia.UI;
using PeldaRia.UI.ToggleBar;
using UnityEngine;

namespace Sydenor.UI.Factories
{
    /// <summary>
    /// Makes toggle bars with a segment for each text: white text on a faint white bar, the selected
    /// segment white with black text, with rounded ends.
    /// </summary>
    public static class ToggleBarFactory
    {
        private const float Height = 44f;

        private const float Inset = 16f;

        public static UIToggleBar Create(Transform parent, params string[] texts)
        {
            UIToggleBar toggleBar = UIRect.Create<UIToggleBar>(parent);
            toggleBar.Height = Height;
            toggleBar.Inset = Inset;
            toggleBar.BackgroundColor = Colors.White10;
            toggleBar.SetCornerRadius(float.MaxValue);
            // Registered before the items are added so that every item is styled as it is created.
            toggleBar.OnItemAdded.AddListener(SetItemStyle);
            // On each selection change every text item is recoloured; items that are not text
            // items are skipped.
            toggleBar.OnValueChanged.AddListener(selected =>
            {
                for (int i = 0; i < toggleBar.ItemCount; i++)
                {
                    UIToggleBarTextItem item = toggleBar.GetItem(i) as UIToggleBarTextItem;
                    if (item != null)
                    {
                        item.Label.Color = i == selected ? Colors.Black : Colors.White;
                    }
                }
            });
            toggleBar.AddTextItems(texts);
            // Width is set after the items exist, so it can account for every segment.
            toggleBar.SetPreferredWidth();
            return toggleBar;
        }

        private static void SetItemStyle(UIToggleBarItem item)
        {
            item.Foreground.BackgroundColor = Colors.White;
            item.Foreground.SetCornerRadius(float.MaxValue);
            UIToggleBarTextItem textItem = item as UIToggleBarTextItem;
            if (textItem != null)
            {
                textItem.Label.Font = Fonts.GetFont(Fonts.SmallSize);
                textItem.Label.FontSize = Fonts.SmallSize;
                // Initial colour follows the item's selected state, matching what the change
                // listener applies later.
                textItem.Label.Color = textItem.Selected ? Colors.Black : Colors.White;
            }
        }
    }
}
