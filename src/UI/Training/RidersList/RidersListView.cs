/*
 * A list view that is its own data source. SetRiders swaps in the rider list and rebuilds all
 * rows. UpdateVisibleItems re-sets only the rows on screen, so their ranks can follow the race
 * without a rebuild. Each row's rank comes from GetRiderRankFunc with the current GenderFilter,
 * and a row click is passed on to RiderClickedAction.
 */
using System;
using System.Collections.Generic;
using Sydenor.UI.Common;
using PeldaRia.UI;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Training.RidersList
{
    /// <summary>
    /// The riders of the find-rider panel, one row each with the rider's rank (got through
    /// GetRiderRankFunc for the current gender filter); clicking a row calls RiderClickedAction with
    /// the rider's id.
    /// </summary>
    public class RidersListView : UIListView, IListViewDataSource
    {
        private const string RecycleId = "RiderListViewItem";

        private List<RiderWrapper> riders = new List<RiderWrapper>();

        public Action<int> RiderClickedAction { get; set; }

        /// <summary>
        /// Rank of a rider: rider id, user id, gender filter.
        /// </summary>
        public Func<int, int, GenderFilter, int> GetRiderRankFunc { get; set; }

        public GenderFilter GenderFilter { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            AllowsSelection = false;
            // The view supplies its own rows, so no other data source needs to be set.
            DataSource = this;
        }

        public void SetRiders(List<RiderWrapper> riders)
        {
            // A null list becomes an empty one, so the row count is always defined.
            this.riders = riders ?? new List<RiderWrapper>();
            ReloadData();
        }

        /// <summary>
        /// Refreshes the ranks of the rows shown.
        /// </summary>
        public void UpdateVisibleItems()
        {
            // Walks every row but refreshes only those with a visible item, so the cost is a
            // lookup per rider plus a refresh per row on screen.
            for (int row = 0; row < riders.Count; row++)
            {
                if (GetVisibleItem(new ListViewPath(0, row)) != null)
                {
                    UpdateItem(new ListViewPath(0, row));
                }
            }
        }

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            return riders.Count;
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            var item = (RiderListViewItem)GetRecycledItem(RecycleId);
            if (item == null)
            {
                item = UIRect.Create<RiderListViewItem>(transform);
                item.RecycleId = RecycleId;
                // Attached once, when the row is created. It reads RiderClickedAction at click
                // time, so setting that property later still reaches recycled rows.
                item.ClickedAction = riderId => RiderClickedAction?.Invoke(riderId);
            }
            item.name = RecycleId + row;
            item.Set(riders[row], GetRank(riders[row]), row);
            return item;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return RiderListViewItem.ViewHeight;
        }

        public void UpdateItem(UIListView listView, int section, int row)
        {
            var item = GetVisibleItem(new ListViewPath(section, row)) as RiderListViewItem;
            // The row check skips a visible item left over after the list shrank.
            if (item != null && row < riders.Count)
            {
                item.Set(riders[row], GetRank(riders[row]), row);
            }
        }

        private int GetRank(RiderWrapper rider)
        {
            // Without a rank function every rank is 0, which the row shows as blank.
            return GetRiderRankFunc != null ? GetRiderRankFunc(rider.Id, rider.UserId, GenderFilter) : 0;
        }
    }
}
