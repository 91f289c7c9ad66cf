/*
 * Supplies the country picker list: one section with no header, one row per entry of Data. Rows
 * reuse recycled CountryListViewItem instances under a single recycle id. A selected row is blue;
 * otherwise even rows are Colors.Black25 and odd rows clear.
 */
using PeldaRia.UI;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Login.SignUp {

    public class CountriesListViewDataSource : IListViewDataSource
    {

        private const string RecycleId = "CountryView";

        /// <summary>
        /// Row indices, both here and in selection paths, index directly into this array, and
        /// GetRowCount follows its length.
        /// </summary>
        public MPCommon.Messages.CountryIso3166[] Data = MPCommon.Messages.CountryIso3166.Countries;

        #region IListViewDataSource
        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0;
        }

        /// <summary>
        /// Example: unselected row 3 is odd, so it is clear, and row 4 gets Colors.Black25. A new
        /// item is created only when the list has no recycled one.
        /// </summary>
        public UIListViewItem GetItem(UIListView listView, int section, int row) {
            var countryName = Data[row].Name;
            var item = (CountryListViewItem)listView.GetRecycledItem(RecycleId);

            if (item == null) {
                item = UIRect.Create<CountryListViewItem>(listView.transform);
                item.RecycleId = RecycleId;
            }

            item.SetCountryName(countryName);
            item.name = "CountryListViewItem" + row;
            if (listView.IsItemSelected(new ListViewPath(section, row))) {
                item.BackgroundColor = Colors.Blue;
            } else {
                item.BackgroundColor = (row % 2 == 1) ? Colors.Clear : Colors.Black25;
            }
            return item;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return CountryListViewItem.ViewHeight;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            return Data.Length;
        }

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        public void UpdateItem(UIListView listView, int section, int row)
        {
        }
        #endregion
    }
}
