/*
 * Configures the mobile statistics grids: each grid passed to SetGridLayout gets 160×80 cells with
 * 4-unit spacing and is remembered. SetSize then switches every remembered grid between those
 * cells and compact 128×64 ones, both 2:1. The spacing stays the same in both modes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Statistics
{
    /// <summary>
    /// Mobile statistics panel: the common tiles in grids of smaller cells.
    /// </summary>
    public class StatisticsViewMobile : StatisticsViewBase
    {
        private static readonly Vector2 CellSize = new Vector2(160, 80);
        private static readonly Vector2 CompactCellSize = new Vector2(128, 64);

        private readonly List<GridLayoutGroup> grids = new List<GridLayoutGroup>();

        protected override void SetGridLayout(GridLayoutGroup grid)
        {
            grid.cellSize = CellSize;
            grid.spacing = new Vector2(4, 4);
            grids.Add(grid);
        }

        public override void SetSize(bool compact)
        {
            foreach (var grid in grids)
            {
                grid.cellSize = compact ? CompactCellSize : CellSize;
            }
        }
    }
}
