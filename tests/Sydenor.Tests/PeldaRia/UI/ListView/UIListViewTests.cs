/*
 * Fills a list view from the countries data source. It checks that only the rows in view are
 * built, that scrolling reuses those same row objects for other rows, and that a click reports
 * section and row and marks that path selected.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using Sydenor.UI.Login.SignUp;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.PeldaRia.UI.ListView
{
    [Collection(ServerCollection.Name)]
    public class UIListViewTests : UITest
    {
        [Fact]
        public void ListFillsFromItsDataSourceRecyclesRowsAndReportsTheSelectedRow()
        {
            UIListView list = UIRect.Create<UIListView>(screen.transform, "countries");
            list.Size = new Vector2(320f, 100f);
            CountriesListViewDataSource countries = new CountriesListViewDataSource();
            list.DataSource = countries;
            List<string> selected = new List<string>();
            list.OnItemSelected.AddListener((section, row) => selected.Add(section + "," + row));
            FrameRunner.RunFrame();
            UIListViewItem[] first = list.VisibleItems;
            Assert.Equal(new[] { "CountryListViewItem0", "CountryListViewItem1", "CountryListViewItem2" }, first.Select(item => item.name));
            // Rows are 45 high, so the content is rows × 45 tall while a 100-high list builds only
            // 3 row objects.
            Assert.Equal(countries.Data.Length * 45f, list.Content.Height);

            list.ScrollToPath(new ListViewPath(0, 10), 0f, false);
            UIListViewItem[] scrolled = list.VisibleItems;
            Assert.Equal(new[] { "CountryListViewItem10", "CountryListViewItem11", "CountryListViewItem12" }, scrolled.Select(item => item.name));
            // The same three objects are rebound to rows 10 to 12 and renamed after them.
            Assert.Equal(first.ToHashSet(), scrolled.ToHashSet());
            // Row 11 sits at 11 × 45 = 495 in the content.
            Assert.Equal(new Vector2(0f, 495f), scrolled[1].Position);

            Click(scrolled[1].gameObject);
            Assert.Equal(new[] { "0,11" }, selected);
            Assert.True(list.IsItemSelected(new ListViewPath(0, 11)));
        }
    }
}
