/*
 * Acts as its own list view data source for one section of riders, with one row per rider under a
 * header row built from StartListViewItem. Rows are reused from the list's recycle pool under a
 * single id and are numbered from 1 in list order.
 */
using System.Collections.Generic;
using Sydenor.Backend.Event;
using PeldaRia.UI;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Dashboard.Event
{
    /// <summary>
    /// The rows of a start list, one per rider, under a header naming the columns.
    /// </summary>
    public class StartListView : UIListView, IListViewDataSource
    {
        private const string RecycleId = "StartListViewItem";

        /// <summary>
        /// Never null, because SetRacers replaces null with an empty list, so GetRowCount and
        /// GetItem always have a list to read.
        /// </summary>
        private List<EventRiderData> racers = new List<EventRiderData>();

        protected override void Initialize()
        {
            base.Initialize();
            AllowsSelection = false;
            // With DataSource set to this object, the list asks it for counts, heights, the header
            // and the rows.
            DataSource = this;
        }

        public void SetRacers(List<EventRiderData> newRacers)
        {
            racers = newRacers ?? new List<EventRiderData>();
            ReloadData();
        }

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            return racers.Count;
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            autoDestroy = true;
            // The header is created anew on each call rather than taken from the recycle pool.
            StartListViewItem header = UIRect.Create<StartListViewItem>(listView.transform, "header");
            header.SetHeader();
            return header;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return StartListViewItem.ViewHeight;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            // Reuses a row left under RecycleId when there is one, and new rows are given that id
            // so they can be reused later.
            var item = (StartListViewItem)listView.GetRecycledItem(RecycleId);
            if (item == null)
            {
                item = UIRect.Create<StartListViewItem>(listView.transform);
                item.RecycleId = RecycleId;
            }

            item.name = RecycleId + row;
            // The shown number is the row plus one, so row 0 shows as 1 and row 4 as 5.
            item.Set(row + 1, racers[row]);
            return item;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return StartListViewItem.ViewHeight;
        }

        public void UpdateItem(UIListView listView, int section, int row)
        {
        }
    }
}
