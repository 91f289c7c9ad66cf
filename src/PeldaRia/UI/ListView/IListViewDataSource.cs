namespace PeldaRia.UI.ListView
{
    /// <summary>
    /// What a list view shows: sections, each with an optional header and rows of given heights. The
    /// list asks for the views of the rows it shows (GetItem, usually taking a row from
    /// UIListView.GetRecycledItem) and for a refresh of a row it shows (UpdateItem).
    /// </summary>
    public interface IListViewDataSource
    {
        int GetSectionCount(UIListView listView);

        int GetRowCount(UIListView listView, int section);

        /// <summary>
        /// The section's header, or null for none; autoDestroy tells the list to destroy it when
        /// the data is reloaded.
        /// </summary>
        UIRect GetHeader(UIListView listView, int section, out bool autoDestroy);

        float GetHeaderHeight(UIListView listView, int section);

        UIListViewItem GetItem(UIListView listView, int section, int row);

        float GetItemHeight(UIListView listView, int section, int row);

        void UpdateItem(UIListView listView, int section, int row);
    }
}
