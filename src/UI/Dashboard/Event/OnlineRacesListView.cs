/*
 * Serves as its own data source: one section with no header, and one fixed-height row per event,
 * drawn with recycled OnlineRaceListViewItem views. SetEvents swaps in a new list and reloads the
 * view. A selected row is mapped back to its event and reported through EventSelected.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Event;
using PeldaRia.UI;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Dashboard.Event
{
    /// <summary>
    /// One event list of the events dashboard (the user's, the running or the upcoming events); a
    /// tapped row is reported through EventSelected.
    /// </summary>
    public class OnlineRacesListView : UIListView, IListViewDataSource
    {
        private const string RecycleId = "OnlineRaceListViewItem";

        /// <summary>
        /// Never null: it starts empty and SetEvents turns null into an empty list, so the counts
        /// and lookups below need no null checks.
        /// </summary>
        private List<EventData> events = new List<EventData>();

        public Action<EventData> EventSelected;

        public EventsListFilter Filter { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            DataSource = this;
            OnItemSelected.AddListener((section, row) =>
            {
                // Rows beyond the end of the current list are ignored instead of indexing out of
                // range.
                if (row < events.Count)
                {
                    EventSelected?.Invoke(events[row]);
                }
            });
        }

        public void SetEvents(List<EventData> newEvents)
        {
            // The given list is stored without being copied, so later changes by the caller appear
            // at the next reload.
            events = newEvents ?? new List<EventData>();
            ReloadData();
        }

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            return events.Count;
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
            // Reuses a row with the same recycle id when the list view has one; otherwise it
            // creates a row under the list and tags it for reuse.
            var item = (OnlineRaceListViewItem)listView.GetRecycledItem(RecycleId);
            if (item == null)
            {
                item = UIRect.Create<OnlineRaceListViewItem>(listView.transform);
                item.RecycleId = RecycleId;
            }

            // Renamed for every row because a recycled item keeps its previous name.
            item.name = RecycleId + row;
            item.Set(events[row]);
            return item;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return OnlineRaceListViewItem.ViewHeight;
        }

        /// <summary>
        /// Left empty; a row's content is set only when GetItem hands it out.
        /// </summary>
        public void UpdateItem(UIListView listView, int section, int row)
        {
        }
    }
}
