using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// Lays views out in a grid from position, columns views a row, row by row: each cell as large
    /// as its view, views horizontalSpacing apart in a row and rows verticalSpacing apart, a row as
    /// high as its highest view.
    /// </summary>
    public static class GridLayout
    {
        public static void LayoutGroup(this IEnumerable<UIRect> items, Vector2 position, float horizontalSpacing, float verticalSpacing, int columns)
        {
            float left = position.x;
            float top = position.y;
            float rowHeight = 0;
            int column = 0;
            foreach (var item in items)
            {
                if (column == columns)
                {
                    column = 0;
                    left = position.x;
                    top += rowHeight + verticalSpacing;
                    rowHeight = 0;
                }
                item.Position = new Vector2(left, top);
                left = item.Right + horizontalSpacing;
                rowHeight = Mathf.Max(rowHeight, item.Height);
                column++;
            }
        }
    }
}
