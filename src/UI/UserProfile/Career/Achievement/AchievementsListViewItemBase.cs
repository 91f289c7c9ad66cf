/*
 * A list row that holds a variable number of cells and lays them out side by side between fixed
 * side insets. The owner adds and removes cells to match a column count, and Add reparents and
 * presizes each one. LayoutChildren recomputes cell count, width and gap from the row width on
 * every pass, and the list uses the static GetItemCount to pick its column count.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
    public abstract class AchievementsListViewItemBase<T> : UIListViewItem where T : UIRect
    {
        public const int ReferenceItemWidth = 240;
        public const int ReferenceItemHeight = 376;
        private const int ReferenceSpace = 32;
        private const int SideInset = 160;
        private const int MinItemWidth = 200;
        private const int MaxItemWidth = 280;

        private readonly List<T> items = new List<T>();

        public int Count => items.Count;

        public void Add(T item)
        {
            item.Parent = transform;
            item.Size = new Vector2(ReferenceItemWidth, ReferenceItemHeight);

            items.Add(item);
        }

        public void Remove(T item)
        {
            items.Remove(item);
        }

        public T Get(int index)
        {
            // An out-of-range index returns null instead of throwing.
            return index < Count ? items[index] : default;
        }

        public T GetLast()
        {
            return items.LastOrDefault();
        }

        public static int GetItemCount(float width)
        {
            // Example: width 1400 gives ceil((1400 - 320 + 32) / 272) = ceil(4.09) = 5 columns;
            // never fewer than 1.
            return Mathf.Max(Mathf.CeilToInt((width - SideInset * 2 + ReferenceSpace) / (ReferenceItemWidth + ReferenceSpace)), 1);
        }

        private static float GetItemWidth(float width, int itemCount)
        {
            // For width 1400 and 5 columns: (1080 - 128) / 5 = 190.4, clamped up to 200.
            return Mathf.Clamp((width - SideInset * 2 - (itemCount - 1) * ReferenceSpace) / itemCount,
                MinItemWidth, MaxItemWidth);
        }

        private static float GetItemSpace(float width, int columnCount, float itemWidth)
        {
            // The gap spreads leftover width: (1080 - 5 * 200) / 4 = 20. A single column falls
            // back to 32.
            return columnCount <= 1 ? ReferenceSpace : (width - SideInset * 2 - columnCount * itemWidth) / (columnCount - 1);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var itemCount = GetItemCount(Width);
            var itemWidth = GetItemWidth(Width, itemCount);
            var itemSpace = GetItemSpace(Width, itemCount, itemWidth);

            var left = (float)SideInset;
            var centerY = Height / 2;

            foreach (var item in items)
            {
                item.Width = itemWidth;
                item.Height = ReferenceItemHeight;
                item.Left = left;
                item.CenterY = centerY;

                left = item.Right + itemSpace;
            }
        }
    }
}
