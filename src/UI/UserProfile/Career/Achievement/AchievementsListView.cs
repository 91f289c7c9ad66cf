/*
 * Feeds a sectioned, grid-like list: section 0 is the page header, and sections 1 to 3 show
 * completed challenges, lifetime achievements and outdoor achievements, each split into rows of
 * columnCount cells. SetData snapshots the three lists, derives columnCount from the view width
 * and reloads, and the list then calls back into the IListViewDataSource methods for counts,
 * headers, heights and items. Rows are recycled by id; each reuse resizes the row to columnCount
 * cells and rebinds them, hiding cells past the end of the data. An empty or null list yields one
 * placeholder row. Cell clicks go out through DisplayDetailedChallenge and
 * DisplayDetailedAchievement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Extensions;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Settings;
using Sydenor.UI.Factories;
using Sydenor.UI.UserProfile.Career.Achievement.Challenge;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
    public class AchievementsListView : UIListView, IListViewDataSource
    {
        private const string EmptyItemRecycleId = "EmptyChallengesRecycleId";
        private const string SupportLinkButtonPath = "Images/Workouts/Icons/icon-help-fill";
        private const string ChallengeItemRecycleId = "ChallengeRecycleId";
        private const string AchievementItemRecycleId = "AchievementRecycleId";
        /// <summary>
        /// Added to every row height in GetItemHeight as the gap between rows.
        /// </summary>
        private const int VerticalSpace = 32;
        /// <summary>
        /// Same value as SideInset in AchievementsListViewItemBase, so section header text lines up
        /// with the first cell of each row.
        /// </summary>
        private const int SideInset = 160;

        private IReadOnlyList<ChallengeData> challenges;
        private IReadOnlyList<CareerAchievementData> lifetimeAchievements;
        private IReadOnlyList<CareerAchievementData> outdoorAchievements;

        /// <summary>
        /// Cells per row; set in SetData and used by row counts, offset math and the cell count of
        /// every bound row. Stays 0 until SetData runs.
        /// </summary>
        private int columnCount;

        public AchievementsListHeaderView HeaderView { get; private set; }
        public AchievementsListSectionHeaderView ChallengesHeaderView { get; private set; }
        public AchievementsListSectionHeaderView LifetimeHeaderView { get; private set; }
        public AchievementsListSectionHeaderView OutdoorHeaderView { get; private set; }
        public Action<CareerAchievementData> DisplayDetailedAchievement { get; set; }
        public Action<ChallengeData> DisplayDetailedChallenge { get; set; }
        public UIIconButton SupportLinkButton { get; private set; }
        public Action SupportLinkButtonAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            ListViewFactory.SetStyle(this);

            Destroy(VerticalScrollBar.gameObject);

            // The view is its own data source, so the section and row callbacks below decide what
            // it shows.
            DataSource = this;

            // Headers are built once and reused across reloads, which is why GetHeader hands them
            // out with autoDestroy false.
            HeaderView = Create<AchievementsListHeaderView>();
            ChallengesHeaderView = CreateSectionHeader(I18n.Other.Get("challenges").ToUpper());
            LifetimeHeaderView = CreateSectionHeader(I18n.Other.Get("lifetime").ToUpper());
            OutdoorHeaderView = CreateSectionHeader(I18n.Other.Get("outdoor").ToUpper());

            // The help button exists only when an external browser can be opened; otherwise
            // SupportLinkButton stays null and LayoutChildren skips it.
            if (AppConfig.CanUseExternalBrowser)
            {
                SupportLinkButton = ButtonFactory.CreateIconButton(OutdoorHeaderView.NavigationHolderView.transform,
                    Resources.Load<Sprite>(SupportLinkButtonPath));
                SupportLinkButton.name = "SupportLinkButton";
                SupportLinkButton.Size = new Vector2(50, 50);
                // The lambda reads SupportLinkButtonAction at click time, so the owner can assign
                // it after Initialize.
                SupportLinkButton.OnClick.AddListener(() => { SupportLinkButtonAction?.Invoke(); });
            }
        }

        private AchievementsListSectionHeaderView CreateSectionHeader(string text)
        {
            var header = Create<AchievementsListSectionHeaderView>();
            header.Set(text, 64, SideInset);
            return header;
        }

        public void SetData(IEnumerable<ChallengeData> challenges, IEnumerable<CareerAchievementData> lifetimeAchievements, IEnumerable<CareerAchievementData> outdoorAchievements)
        {
            // ToList evaluates a lazy query once and keeps a snapshot; a null argument stays null
            // and later shows as the empty placeholder.
            this.challenges = challenges?.ToList();
            this.lifetimeAchievements = lifetimeAchievements?.ToList();
            this.outdoorAchievements = outdoorAchievements?.ToList();

            // Must come before ReloadData, since row counts and cell binding divide by or loop
            // over columnCount.
            columnCount = GetColumnCount();

            ReloadData();
            ScrollToTop(false);
        }

        public int GetColumnCount()
        {
            // Uses the same static formula the row items apply in their own layout; the type
            // argument does not change the result.
            return AchievementsListViewItemBase<ChallengeView>.GetItemCount(Width);
        }

        /// <summary>
        /// Section 0 has no rows (GetRowCount returns 0 there) and exists only to show HeaderView.
        /// </summary>
        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            switch (section)
            {
                case 0:
                    autoDestroy = false;
                    return HeaderView;
                case 1:
                    autoDestroy = false;
                    return ChallengesHeaderView;
                case 2:
                    autoDestroy = false;
                    return LifetimeHeaderView;
                case 3:
                    autoDestroy = false;
                    return OutdoorHeaderView;
                default:
                    autoDestroy = true;
                    return null;
            }
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            switch (section)
            {
                case 0:
                    return HeaderView.Height;
                case 1:
                    return ChallengesHeaderView.Height;
                case 2:
                    return LifetimeHeaderView.Height;
                case 3:
                    return OutdoorHeaderView.Height;
                default:
                    return 0;
            }
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            switch (section)
            {
                case 1:
                    return GetChallengeView(row);
                case 2:
                    return GetAchievementView<AchievementsListViewItem, AchievementView>(lifetimeAchievements, row);
                case 3:
                    return GetAchievementView<OutdoorAchievementsListViewItem, OutdoorAchievementView>(outdoorAchievements, row);
                default:
                    return null;
            }
        }

        private UIListViewItem GetChallengeView(int row)
        {
            // An empty list still gets one row from CalculateRowCount, so the placeholder can
            // show.
            if (challenges.IsNullOrEmpty())
            {
                return GetEmptyView();
            }

            // as yields null when nothing is recycled, which falls through to creating a new row.
            var result = GetRecycledItem(ChallengeItemRecycleId) as ChallengesListViewItem;

            if (result == null)
            {
                result = Create<ChallengesListViewItem>();
                result.RecycleId = ChallengeItemRecycleId;
                result.AutoDestroy = true;
            }

            // Bring the recycled row to exactly columnCount cells, since it may have been built
            // for a different width; each change flags the row for relayout.
            while (result.Count < columnCount)
            {
                var childView = Create<ChallengeView>(transform);
                childView.name = "challengeView";

                result.Add(childView);

                result.NeedsLayoutChildren = true;
            }
            while (result.Count > columnCount)
            {
                var childView = result.GetLast();

                Destroy(childView.gameObject);

                result.Remove(childView);

                result.NeedsLayoutChildren = true;
            }

            for (var i = 0; i < columnCount; i++)
            {
                // Example: with 7 challenges and 5 columns, row 1 maps its cells to offsets 5 to
                // 9; offsets 5 and 6 bind, 7 to 9 are hidden.
                var offset = row * columnCount + i;

                var view = result.Get(i);

                if (offset < challenges.Count)
                {
                    view.Hidden = false;
                    view.Set(challenges[offset]);

                    // Recycled cells keep their old listeners; clearing first stops a click from
                    // also opening an item the cell showed earlier.
                    view.OnClick.RemoveAllListeners();
                    // offset is declared inside the loop, so each lambda captures its own index.
                    view.OnClick.AddListener(() => DisplayDetailedChallenge(challenges[offset]));
                }
                else
                {
                    view.Hidden = true;
                }
            }

            return result;
        }

        /// <summary>
        /// T is the row type and U its cell type, so one method serves both lifetime and outdoor
        /// rows.
        /// </summary>
        private UIListViewItem GetAchievementView<T, U>(IReadOnlyList<CareerAchievementData> achievements, int row)
            where T : AchievementsListViewItemBase<U>
            where U : AchievementView
        {
            if (achievements.IsNullOrEmpty())
            {
                return GetEmptyView();
            }

            // Both achievement row types share one recycle id; if the recycled row is the other
            // type, as T gives null and a new row is created.
            var result = GetRecycledItem(AchievementItemRecycleId) as T;

            if (result == null)
            {
                result = Create<T>();
                result.RecycleId = AchievementItemRecycleId;
                result.AutoDestroy = true;
            }

            while (result.Count < columnCount)
            {
                var childView = Create<U>(transform);
                childView.name = "achievementView";

                result.Add(childView);

                result.NeedsLayoutChildren = true;
            }
            while (result.Count > columnCount)
            {
                var childView = result.GetLast();

                Destroy(childView.gameObject);

                result.Remove(childView);

                result.NeedsLayoutChildren = true;
            }

            for (var i = 0; i < columnCount; i++)
            {
                var offset = row * columnCount + i;

                var view = result.Get(i);

                if (offset < achievements.Count)
                {
                    view.Hidden = false;
                    view.Set(achievements[offset]);
                    view.NeedsLayoutChildren = true;
                    view.OnClick.RemoveAllListeners();

                    //do not respond to click action when not completed
                    if (!(view is OutdoorAchievementView outdoorView) || !outdoorView.ShowsInProgressAchievement)
                    {
                        view.OnClick.AddListener(() => DisplayDetailedAchievement(achievements[offset]));
                    }
                }
                else
                {
                    view.Hidden = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Shared placeholder row for any empty section; GetItemHeight gives it the 168 height.
        /// </summary>
        private UIListViewItem GetEmptyView()
        {
            var result = GetRecycledItem(EmptyItemRecycleId);

            if (result == null)
            {
                result = Create<EmptyAchievementsListViewItem>();
            }

            return result;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            switch (section)
            {
                case 1:
                    // 376 matches ReferenceItemHeight of the row cells; with VerticalSpace a
                    // filled row is 408 tall and the placeholder 200.
                    return (challenges.IsNullOrEmpty() ? 168 : 376) + VerticalSpace;
                case 2:
                    return (lifetimeAchievements.IsNullOrEmpty() ? 168 : 376) + VerticalSpace;
                case 3:
                    return (outdoorAchievements.IsNullOrEmpty() ? 168 : 376) + VerticalSpace;
                default:
                    return 0;
            }
        }

        public int GetRowCount(UIListView listView, int section)
        {
            switch (section)
            {
                case 1:
                    return CalculateRowCount(challenges);
                case 2:
                    return CalculateRowCount(lifetimeAchievements);
                case 3:
                    return CalculateRowCount(outdoorAchievements);
                default:
                    return 0;
            }
        }

        private int CalculateRowCount<T>(IReadOnlyList<T> listOfData)
        {
            // Example: 7 items over 5 columns gives ceil(1.4) = 2 rows; null or empty gives 1 for
            // the placeholder.
            return listOfData.IsNullOrEmpty() ? 1 : (int)Math.Ceiling((float)listOfData.Count / columnCount);
        }

        public int GetSectionCount(UIListView listView)
        {
            // Must stay in step with the switch cases above: the page header plus three content
            // sections.
            return 4;
        }

        public void UpdateItem(UIListView listView, int section, int row)
        {
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (SupportLinkButton != null)
            {
                // Places the help icon 8 units right of the outdoor header label, vertically
                // centred on it.
                SupportLinkButton.Left = OutdoorHeaderView.Label.Right + MarginFactory.Margin8;
                SupportLinkButton.CenterY = OutdoorHeaderView.Label.CenterY;
            }

            // Grows the content height by Margin64 so space is left below the last row.
            Content.Size = new Vector2(Content.Size.x, Content.Size.y + MarginFactory.Margin64);
        }
    }
}
