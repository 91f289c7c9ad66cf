/*
 * Feeds the split results list one section of rows taken from Data in order. It reuses recycled
 * row views by id, shows no header and gives every row the same height.
 */
using System.Collections.Generic;
using PeldaRia.UI;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Spectator.SplitsResults
{
    /// <summary>
    /// Single-section list of Data in its order; each row shows its gap to the first row.
    /// </summary>
    public class SplitResultsListDataSource : IListViewDataSource
    {
        private const string RecycleId = "SplitResultListViewItem";

        /// <summary>
        /// GetItem reads rows from it, so changes to it show only once the list reloads.
        /// </summary>
        public List<ResultWrapper> Data = new List<ResultWrapper>();

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            return Data.Count;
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
            // Reuses a row the list set aside under this id; a fresh row is created and tagged
            // only when none is free.
            var item = (SplitResultListViewItem)listView.GetRecycledItem(RecycleId);
            if (item == null)
            {
                item = UIRect.Create<SplitResultListViewItem>(listView.transform);
                item.RecycleId = RecycleId;
            }

            item.name = RecycleId + row;
            // The gap is this row's time minus row 0's time. Example: 1:02:10 and 1:02:40 give 30
            // seconds. A row ahead of row 0 gets a negative gap, which the item shows as a plain
            // time.
            item.Set(Data[row], Data[row].Time - Data[0].Time);
            return item;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return SplitResultListViewItem.ViewHeight;
        }

        /// <summary>
        /// Rows change only when GetItem runs again, on ReloadData.
        /// </summary>
        public void UpdateItem(UIListView listView, int section, int row)
        {
        }
    }
}
