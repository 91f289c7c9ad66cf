/*
 * Shows routes as a scrolling grid whose rows each hold as many cards as fit the width, under one
 * fixed filter header. The view is its own data source: UpdateView stores the routes, the column
 * count and the units, swaps in an error view or a no-routes note as needed, and reloads; the list
 * then asks GetRowCount and GetItem, which recycles rows, resizes each to the column count and
 * fills its cards by position. Header events go to the controller added in Awake, and card clicks
 * to RouteSelected.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Category;
using Sydenor.Backend.Route.Info;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Units;
using UnityEngine;
using I18n = Sydenor.I18n;

namespace Sydenor.UI.Workout.SelectRoute.Routes
{
    /// <summary>
    /// Grid of route cards under the filter header (categories and search). Each list row is one
    /// RouteViewsListViewItem holding columnCount cards. A click on a card tells RouteSelected.
    /// </summary>
    public class RoutesListView : UIListView, IListViewDataSource
    {
        private const string ItemRecycleId = "RouteListItemRecycleId";
        private const int HorizontalSpace = 48;
        /// <summary>
        /// The fixed height the list gives the filter header; it has to fit the header's stacked
        /// layout.
        /// </summary>
        private const int HeaderHeight = 560;
        private const int SideInset = 160;

        public RoutesFilterHeaderView FilterHeader { get; private set; }
        private NoDataView noDataView;

        private IReadOnlyList<RouteInfoData> routes;
        private UnitSystem unitSystem;
        private int columnCount = 1;

        public RoutesListViewController Controller { get; private set; }

        public Action<RouteInfoData> RouteSelected { get; set; }
        public Action CloseButtonClicked { get; set; }
        public Action ErrorDisplayedChanged { get; set; }

        public ErrorView ErrorView { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            // Added in Awake because Initialize wires the header's callbacks to Controller's
            // methods.
            Controller = this.AddComponent<RoutesListViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            ListViewFactory.SetStyle(this);

            // The view answers its own list queries, with FilterHeader as the single section
            // header and rows of cards below it.
            DataSource = this;

            FilterHeader = Create<RoutesFilterHeaderView>();
            FilterHeader.name = nameof(FilterHeader);
            FilterHeader.CloseButton.OnClick.AddListener(() =>
            {
                CloseButtonClicked?.Invoke();
            });
            FilterHeader.CategoriesTabBar.TabSelectedAction = Controller.SelectCategory;
            FilterHeader.SearchTextChanged = Controller.SearchTextChanged;
            FilterHeader.SearchEnterPressed = Controller.SearchEnterPressed;
        }

        public void SetCategories(CategoryData[] categories, int selectedIndex)
        {
            FilterHeader.SetCategories(categories, selectedIndex);
        }

        /// <summary>
        /// A null list shows the error view, an empty one the no-routes note; null entries are
        /// placeholders.
        /// </summary>
        public void UpdateView(IReadOnlyList<RouteInfoData> routes, UnitSystem unitSystem)
        {
            // Recomputed on every update, so a width change takes effect with the next data.
            columnCount = GetRouteColumnCount();
            this.routes = routes;
            this.unitSystem = unitSystem;

            // Clears any previous error or note first, so at most one of them exists at a time.
            HideEmptyState();
            if (routes == null)
            {
                ShowError();
            }
            else if (routes.Count == 0)
            {
                // Parented to the header so it scrolls with it; LayoutChildren places it below the
                // header.
                noDataView = Create<NoDataView>(FilterHeader.transform);
                noDataView.SetLabel(I18n.Workout.Get("noRoutesToDisplay"));
                noDataView.TrimSize();
            }

            // ShowPlaceholders sends all-null lists, so a null first entry means no results yet
            // and the count shows 0.
            var placeholders = routes != null && routes.Count > 0 && routes[0] == null;
            FilterHeader.SetResultsLabel(routes == null || placeholders ? 0 : routes.Count);

            ReloadData();
            ScrollToTop(false);
            LayoutChildrenIfNeeded();
        }

        private void ShowError()
        {
            ErrorView = Create<ErrorView>(FilterHeader.transform);
            ErrorView.SetButtonAction(Controller.Retry);
            ErrorView.TrimSize();
            // Fires here and again when HideEmptyState destroys it, so listeners can check
            // ErrorView for the current state.
            ErrorDisplayedChanged?.Invoke();
        }

        private void HideEmptyState()
        {
            if (ErrorView != null)
            {
                Destroy(ErrorView.gameObject);
                ErrorView = null;
                ErrorDisplayedChanged?.Invoke();
            }
            if (noDataView != null)
            {
                Destroy(noDataView.gameObject);
                noDataView = null;
            }
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Cards are about 412 wide including one gap; never below 1.
        /// </summary>
        public int GetRouteColumnCount()
        {
            // Example: a width of 1920 gives 1920 - 320 + 48 = 1648, and 1648 / 412 rounds to 4;
            // the 48 added back covers the missing gap after the last card.
            var unclipped = Width - SideInset * 2 + HorizontalSpace;
            return Mathf.Max(1, Mathf.RoundToInt(unclipped / 412f));
        }

        #region DataSource

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            autoDestroy = false;
            // Not auto-destroyed: the same FilterHeader instance serves every reload.
            return FilterHeader;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return HeaderHeight;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            var item = GetRecycledItem(ItemRecycleId) as RouteViewsListViewItem;
            if (item == null)
            {
                item = Create<RouteViewsListViewItem>();
                item.RecycleId = ItemRecycleId;
                item.AutoDestroy = true;
                item.Space = HorizontalSpace;
            }

            // A recycled row may carry another card count from before a width change; cards are
            // added or destroyed until it has exactly columnCount.
            while (item.Count < columnCount)
            {
                item.Add(Create<RouteCard>(transform));
                item.NeedsLayoutChildren = true;
            }
            while (item.Count > columnCount)
            {
                var card = item.GetLast();
                Destroy(card.gameObject);
                item.Remove(card);
                item.NeedsLayoutChildren = true;
            }

            // Example: width 1920 and 4 columns give (1920 - 320 - 3 * 48) / 4 = 364, the same as
            // RouteCard.CardWidth.
            var cardWidth = (Width - SideInset * 2 - (columnCount - 1) * HorizontalSpace) / columnCount;
            for (var i = 0; i < columnCount; i++)
            {
                var offset = row * columnCount + i;
                var card = item.Get(i);
                card.Width = cardWidth;
                // Cards past the end of the list are hidden, e.g. 7 routes in 4 columns hide the
                // last card of row 1.
                card.Hidden = offset >= routes.Count;
                if (!card.Hidden)
                {
                    var route = routes[offset];
                    // A recycled card still holds the previous route's listener; placeholders get
                    // none, so clicking them does nothing.
                    card.OnClick.RemoveAllListeners();
                    if (route != null)
                    {
                        card.OnClick.AddListener(() => RouteSelected?.Invoke(route));
                    }
                    // offset doubles as the placeholder's fade index.
                    card.Set(route, offset, unitSystem);
                }
            }

            return item;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            // 224 is RouteCard.CardHeight 176 plus 48.
            return 224f;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            // Rounds up: 7 routes in 4 columns make 2 rows; a null list makes none, so GetItem
            // never reads a null routes.
            return routes == null ? 0 : (int) Math.Ceiling((float) routes.Count / columnCount);
        }

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        public void UpdateItem(UIListView listView, int section, int row)
        {

        }

        #endregion

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            UIRect emptyState = ErrorView != null ? ErrorView : (UIRect) noDataView;
            if (emptyState != null)
            {
                // Centred on the header's width and 20 below its bottom, in the header's own
                // coordinates.
                emptyState.CenterX = FilterHeader.Width * 0.5f;
                emptyState.Top = FilterHeader.Height + 20f;
            }
        }
    }
}
