using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// Lays views out in one row in their own sizes: spacing apart, the row centred in bounds
    /// horizontally and each view centred in bounds vertically. Hidden views take no place.
    /// </summary>
    public static class HorizontalLayout
    {
        public static void LayoutGroup(IEnumerable<UIRect> items, Rect bounds, float spacing)
        {
            float width = 0;
            int count = 0;
            foreach (var item in items)
            {
                if (item.Hidden)
                {
                    continue;
                }
                width += item.Width;
                count++;
            }
            width += spacing * Mathf.Max(0, count - 1);

            float left = bounds.x + (bounds.width - width) / 2;
            foreach (var item in items)
            {
                if (item.Hidden)
                {
                    continue;
                }
                item.Left = left;
                item.CenterY = bounds.y + bounds.height / 2;
                left = item.Right + spacing;
            }
        }
    }
}
