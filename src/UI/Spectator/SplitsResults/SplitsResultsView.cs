/*
 * Spectator panel that lists rider results at one route split. One dropdown chooses the split,
 * ordered by distance, and another filters by gender. A list view below a header row shows the
 * converted results sorted by position. SetSplitData supplies the split-to-results dictionary, the
 * riders, the followed rider and the starting split. UpdateSplitData later replaces one split's
 * results and refreshes the list only when that split is shown. scrollToEnd decides whether new
 * results pull the list to the bottom. A split change or ShowLast sets it. The mouse wheel, a
 * gender change or ShowFirst clears it.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Detail;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Spectator.SplitsResults
{
    public class SplitsResultsView : UIView
    {
        
        public SplitResultsListView ResultsListView { get; private set; }
        public PeldaRia.UI.Dropdown.UIDropdown SplitSelectionDropdown { get; private set; }
        public PeldaRia.UI.Dropdown.UIDropdown GenderFilterSelectionDropdown { get; private set; }
        private PeldaRia.UI.UIView listHeaderView;
        private UIRect headerTitlesRect;
        private UILabel nameLabel;
        private UILabel teamLabel;
        private UILabel timeGapLabel;
        
        public SpectatorScreenController SpectatorScreenController { get; set; }
        
        /// <summary>
        /// The setter re-renders the current split so the followed-rider flag on each row is
        /// recomputed. Before any split is selected it only stores the value.
        /// </summary>
        public int FollowedRiderUserId
        {
            get => followedRiderUserId;
            set
            {
                followedRiderUserId = value;
                if (currentSplit != null)
                    UpdateSplitData(currentSplit, splitsResults[currentSplit].UserResults);
            }
        }
        private int followedRiderUserId = -1;
        /// <summary>
        /// Horizontal insets of headerTitlesRect inside listHeaderView; for example, an 800-wide
        /// header leaves 800 - 148 - 75 = 577 for the titles.
        /// </summary>
        private const int         HeaderRectMarginLeft = 148;
        private const int         HeaderRectMarginRight = 75;
        private GenderFilter genderFilter;
        private bool scrollToEnd = true;
        private RouteDetailSplitData currentSplit;
        /// <summary>
        /// Key order here does not matter. Every use sorts the keys by Distance, so dropdown index
        /// i always means the i-th split by distance.
        /// </summary>
        private Dictionary<RouteDetailSplitData, RouteSplitResultData> splitsResults = new Dictionary<RouteDetailSplitData, RouteSplitResultData>();
        private List<Backend.Training.Riders.IRouteRider> riders = new List<Backend.Training.Riders.IRouteRider>();

        protected override void Initialize()
        {
            base.Initialize();
            RaycastTarget = false;
            SplitSelectionDropdown = DropdownFactory.Create(transform, "SplitSelectionDropdown", ButtonSize.Plain);
            SplitSelectionDropdown.OnValueChanged.AddListener(SplitSelectionChanged);
            GenderFilterSelectionDropdown = DropdownFactory.Create(transform, "GenderFilterSelectionDropdown", ButtonSize.Plain);
            // Item order All, Men, Women must match the GenderFilter values, because the selected
            // index is cast straight to GenderFilter.
            GenderFilterSelectionDropdown.SetItems(new[]{I18n.General.Get("allLabel"), I18n.General.Get("menLabel"), I18n.General.Get("womenLabel")});
            GenderFilterSelectionDropdown.OnValueChanged.AddListener(GenderFilterSelectionChanged);
            GenderFilterSelectionDropdown.SelectedIndex = (int)GenderFilter.All;
            
            listHeaderView = UIRect.Create<UIView>(transform, "listHeaderView");
            listHeaderView.BackgroundColor = Colors.Black;
            listHeaderView.CornerRadius = new Vector4(16, 16, 0, 0);
            headerTitlesRect = UIRect.Create<UIRect>(transform, "headerTitlesRect");
            // Header columns: name fixed at 200 wide on the left, team taking the remaining width,
            // and time gap fixed at 170 on the right.
            var layout = headerTitlesRect.AddComponent<HorizontalLayoutGroup>();
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = false;
            layout.childAlignment = TextAnchor.MiddleLeft;
            nameLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("riderViewRiderNameLabel"), 16, FontTypeFace.Proportional);
            nameLabel.name = nameof(nameLabel);
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            nameLabel.Color = Colors.White;
            var layoutNameLabel = nameLabel.AddComponent<LayoutElement>();
            layoutNameLabel.preferredWidth = 200;
            layoutNameLabel.minWidth = 200;
            layoutNameLabel.preferredHeight = 45;
            
            teamLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("Team"), 16, FontTypeFace.Proportional);
            teamLabel.name = nameof(teamLabel);
            teamLabel.Alignment = TextAnchor.MiddleCenter;
            teamLabel.Color = Colors.White;
            var layoutTeamLabel = teamLabel.AddComponent<LayoutElement>();
            layoutTeamLabel.flexibleWidth = 1;
            layoutTeamLabel.preferredHeight = 30;
            
            timeGapLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("splitResultsTimeGapLabel"), 16, FontTypeFace.Proportional);
            timeGapLabel.name = nameof(timeGapLabel);
            timeGapLabel.Alignment = TextAnchor.MiddleRight;
            timeGapLabel.Color = Colors.White;
            var layoutTimeGapLabel = timeGapLabel.AddComponent<LayoutElement>();
            layoutTimeGapLabel.preferredWidth = 170;
            layoutTimeGapLabel.minWidth = 170;
            layoutTimeGapLabel.preferredHeight = 45;
            
            ResultsListView = UIRect.Create<SplitResultsListView>(transform);
        }

        private void SplitSelectionChanged(int index)
        {
            scrollToEnd = true;
            // Example: splits at distances 5, 2 and 10 sort to 2, 5, 10, so index 1 selects the
            // split at distance 5. This matches the dropdown item order built in SetSplitData.
            currentSplit = splitsResults.OrderBy(sr => sr.Key.Distance).Select(sr => sr.Key).ToList()[index];
            var split = splitsResults[currentSplit];
            SetSplitResultsList(split.UserResults == null ? new List<ResultWrapper>() : ConvertResultList(split.UserResults).OrderBy(r => r.Position).ToList());
            if (SpectatorScreenController != null)
            {
                // The controller receives the dropdown index, not the split object.
                SpectatorScreenController.RequestSplitResults(index);
                SpectatorScreenController.FixCameraOnSplit(index);
            }
        }

        private void GenderFilterSelectionChanged(int index)
        {
            genderFilter = (GenderFilter) index;
            // A filter change keeps the current scroll position instead of jumping to the end.
            scrollToEnd = false;
            if (currentSplit != null)
                UpdateSplitData(currentSplit, splitsResults[currentSplit].UserResults);
        }

        private void SetSplitResultsList(List<ResultWrapper> results)
        {
            switch (genderFilter)
            {
                case GenderFilter.Men:
                    results = results.Where(r => r.Gender == Backend.User.UserGender.Male).ToList();
                    break;
                case GenderFilter.Women:
                    results = results.Where(r => r.Gender == Backend.User.UserGender.Female).ToList();
                    break;
            }
            // Filtered lists are renumbered from 1; for example, men at overall positions 2, 5 and
            // 7 become 1, 2 and 3. With All, the original positions are kept.
            if (genderFilter != GenderFilter.All)
                UpdatePositions(results);
            (ResultsListView.DataSource as SplitResultsListDataSource).Data = results;
            ResultsListView.ReloadData();
        }

        private void UpdatePositions(List<ResultWrapper> results)
        {
            for (int i = 0; i < results.Count; i++)
            {
                results[i].Position = i+1;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Fixed layout: dropdowns at top 41, the gender dropdown 20 to the right of the split
            // dropdown, a 45-high header at 95, and a 547-high list directly below it.
            SplitSelectionDropdown.Top = 41;
            GenderFilterSelectionDropdown.CenterY = SplitSelectionDropdown.CenterY;
            GenderFilterSelectionDropdown.Left = SplitSelectionDropdown.Right + 20;

            listHeaderView.Size = new Vector2(Size.x, 45f);
            listHeaderView.Top = 95;
            headerTitlesRect.Size = new Vector2(listHeaderView.Size.x - HeaderRectMarginLeft - HeaderRectMarginRight, listHeaderView.Size.y);
            headerTitlesRect.Top = listHeaderView.Top;
            headerTitlesRect.Left = listHeaderView.Left + HeaderRectMarginLeft;
            
            ResultsListView.Size = new Vector2(Size.x, 547);
            ResultsListView.Top = listHeaderView.Bottom;
        }

        protected override void Update()
        {
            base.Update();
            // Any wheel movement stops auto-follow until the split changes or ShowLast is called.
            if(Input.mouseScrollDelta.magnitude > 0)
                scrollToEnd = false;
        }

        private List<ResultWrapper> ConvertResultList(List<UserSplitResultData> results)
        {
            if (results == null)
                return new List<ResultWrapper>();
            
            // Each result gets its rider's colour and a flag marking the followed rider.
            return results.Select(r => r.ConvertToWrapperClass(GetRiderColor(r.UserId), r.UserId == FollowedRiderUserId)).ToList();
        }

        /// <summary>
        /// Linear search over riders; riders missing from the list are shown in yellow.
        /// </summary>
        private Color GetRiderColor(int riderUserId)
        {
            foreach (var rider in riders)
            {
                if (rider.UserId == riderUserId)
                    return rider.UserColor;
            }
            return Colors.Yellow;
        }

        public void SetSplitData(Dictionary<RouteDetailSplitData, RouteSplitResultData> splitsResults, int currentSplitIndex, List<Backend.Training.Riders.IRouteRider> riders, int followedRiderUserId)
        {
            this.splitsResults = splitsResults;
            // This is set through the property. If a split is already current, it is re-rendered
            // against the new dictionary before riders is replaced.
            FollowedRiderUserId = followedRiderUserId;
            this.riders = riders;
            SplitSelectionDropdown.SetItems(splitsResults.OrderBy(sr => sr.Key.Distance).Select(sr => sr.Key).Select(r => r.Name).ToArray());
            // A negative index is clamped to 0; there is no upper clamp.
            currentSplitIndex = Mathf.Max(currentSplitIndex, 0);
            SplitSelectionDropdown.SelectedIndex = currentSplitIndex;
            // Fills the list and notifies the controller for the starting split.
            SplitSelectionChanged(currentSplitIndex);
        }

        public void UpdateSplitData(RouteDetailSplitData split, List<UserSplitResultData> splitResults)
        {
            // split must already be a key in splitsResults. Results for splits not on screen are
            // stored and appear when that split is selected.
            splitsResults[split].UserResults = splitResults;
            if (split == currentSplit)
            {
                SetSplitResultsList(ConvertResultList(splitResults).OrderBy(r => r.Position).ToList());
                // Only scrolls when there are results and auto-follow is still on.
                if (splitResults != null && splitResults.Count > 0 && scrollToEnd)
                    ResultsListView.ScrollToBottom();
            }
        }

        public void ShowFirst()
        {
            // Does nothing until a split has been chosen and is present in the dictionary.
            if (currentSplit == null || splitsResults == null || !splitsResults.ContainsKey(currentSplit))
                return;
            
            // Also turns auto-follow off, so later updates leave the view at the top.
            scrollToEnd = false;
            if (splitsResults[currentSplit].UserResults != null && splitsResults[currentSplit].UserResults.Count > 0)
                ResultsListView.ScrollToTop();
        }

        public void ShowLast()
        {
            if (currentSplit == null || splitsResults == null || !splitsResults.ContainsKey(currentSplit))
                return;
            
            // Also turns auto-follow on, so later updates keep the newest results in view.
            scrollToEnd = true;
            if (splitsResults[currentSplit].UserResults != null && splitsResults[currentSplit].UserResults.Count > 0)
                ResultsListView.ScrollToBottom();
        }
    }
}
