/*
 * Lays out the route list's header from top to bottom: title and close button, category tabs, the
 * search box and the result count. It only forwards the search field's events to SearchTextChanged
 * and SearchEnterPressed; RoutesListView wires these and the tab bar to its controller.
 * SetCategories fills the tabs and SetResultsLabel the count.
 */
using System;
using System.Linq;
using Sydenor.Backend.Category;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.Common.TabBar;
using PeldaRia.UI;
using UnityEngine;
using I18n = Sydenor.I18n;

namespace Sydenor.UI.Workout.SelectRoute.Routes
{
    /// <summary>
    /// Header of the route list: title, close button, the category tabs, the search field and the
    /// result count, with the same 160 side inset the card grid uses.
    /// </summary>
    public class RoutesFilterHeaderView : UIView
    {
        private const float SideInset = 160f;
        private const string CloseButtonIconPath = "Images/Workouts/Icons/icon-close";

        public UIIconButton CloseButton { get; private set; }
        public UIInputField SearchInput { get; private set; }
        public TabBarView CategoriesTabBar { get; private set; }

        public Action<string> SearchTextChanged { get; set; }
        public Action<bool> SearchEnterPressed { get; set; }

        private UILabel titleLabel;
        private UIView searchInputBackground;
        private UILabel resultsLabel;

        protected override void Initialize()
        {
            base.Initialize();

            titleLabel = LabelFactory.Create(transform, 80, Fonts.Workouts.BarlowCondensed600);
            titleLabel.name = nameof(titleLabel);
            titleLabel.Text = I18n.Workout.Get("selectRouteLabel").ToUpper();
            titleLabel.Color = Colors.Workouts.White;

            CloseButton = ButtonFactory.CreateIconButton(transform, Resources.Load<Sprite>(CloseButtonIconPath));
            CloseButton.name = nameof(CloseButton);

            CategoriesTabBar = Create<TabBarView>(transform, nameof(CategoriesTabBar));

            searchInputBackground = Create<UIView>(transform, nameof(searchInputBackground));
            searchInputBackground.BackgroundColor = Colors.Workouts.Surface;
            searchInputBackground.SetCornerRadius(16);

            SearchInput = InputFieldFactory.Workouts.Create(searchInputBackground.transform);
            SearchInput.name = nameof(SearchInput);
            SearchInput.PlaceholderText = I18n.Workout.Get("searchPlaceholder");
            SearchInput.SetCornerRadius(8);
            // The wrappers read the properties when the event fires, so SearchTextChanged and
            // SearchEnterPressed can be set after Initialize, as RoutesListView does.
            SearchInput.OnValueChanged.AddListener(s => { SearchTextChanged?.Invoke(s); });
            SearchInput.OnEnterPressed.AddListener(b => { SearchEnterPressed?.Invoke(b); });

            resultsLabel = LabelFactory.Create(transform, 56, Fonts.Workouts.BarlowCondensed500);
            resultsLabel.name = nameof(resultsLabel);
            resultsLabel.Color = Colors.Workouts.White;
            // Shows a zero count before any routes arrive.
            SetResultsLabel(0);
        }

        public void SetCategories(CategoryData[] categories, int selectedIndex)
        {
            CategoriesTabBar.SetTabs(categories.Select(c => c.Name.ToUpper()).ToArray());
            // Must follow SetTabs, which clears the selection.
            CategoriesTabBar.SelectTab(selectedIndex);
            NeedsLayoutChildren = true;
        }

        public void SetResultsLabel(int results)
        {
            resultsLabel.Text = string.Format(I18n.Workout.Get("searchResultsFormat"), results).ToUpper();
            // Trimmed here because LayoutChildren only positions this label.
            resultsLabel.TrimSize();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.TrimSize();
            titleLabel.Layout(0, 0, 0, 0, SideInset, 80, 0, 0);

            // The close button is centred at x 80, inside the 160 inset left of the title, on the
            // title's vertical centre.
            CloseButton.CenterX = 80;
            CloseButton.CenterY = titleLabel.CenterY;

            // Stacked downward: tabs 32 under the title, the 120 high search box 32 under the tabs
            // and as wide as the view less both insets, the input 32 inside it on every side, and
            // the result count 48 below. RoutesListView gives the header a fixed 560, which has to
            // hold all of this.
            CategoriesTabBar.Position = new Vector2(SideInset, titleLabel.Bottom + 32);

            searchInputBackground.Size = new Vector2(Width - SideInset * 2, 120);
            searchInputBackground.Position = new Vector2(SideInset, CategoriesTabBar.Bottom + 32);

            SearchInput.Size = new Vector2(searchInputBackground.Width - 64, searchInputBackground.Height - 64);
            SearchInput.Position = new Vector2(32, 32);

            resultsLabel.Left = SideInset;
            resultsLabel.Top = searchInputBackground.Bottom + 48;
        }
    }
}
