/*
 * Shows workout search results as a one-section list in which each row is a WorkoutListViewItem
 * holding columnCount cards. The search header is the section header. UpdateView takes each result
 * from the controller and picks a case: null shows an error view, an empty list shows a no-data
 * view, and anything else is stored before the data is reloaded. Null entries in a list are
 * placeholders shown while a search is running, and they are not sorted or counted. The error and
 * no-data views are children of the header and are placed just below it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;
using I18n = Sydenor.I18n;

namespace Sydenor.UI.Workout.SelectWorkout
{
    public class WorkoutListView : UIListView, IListViewDataSource
    {
        private const string ItemRecycleId = "WorkoutListItemRecycleId";
        private const int HorizontalSpace = 48;
        private const int VerticalSpace = 48;

        /// <summary>
        /// Height of the section header, which is the search header view.
        /// </summary>
        private const int HeaderHeight = 520;
        /// <summary>
        /// Left and right margin of the card grid; the search header uses the same inset.
        /// </summary>
        private const int SideInset = 160;

        public WorkoutSearchHeaderView HeaderView;
        private NoDataView noDataView;

        /// <summary>
        /// Null until the first UpdateView; it may contain null placeholder entries.
        /// </summary>
        private List<WorkoutData> workouts;
        private int columnCount;

        public WorkoutListViewController Controller { get; private set; }

        public Action<WorkoutData> WorkoutSelected { get; set; }

        public Action BackButtonClicked { get; set; }
        public Action ErrorDisplayedChanged { get; set; }

        public ErrorView ErrorView { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            Controller = this.AddComponent<WorkoutListViewController>();
        }

        protected override void Start()
        {
            base.Start();

            ReloadData();
        }

        protected override void Initialize()
        {
            base.Initialize();

            ListViewFactory.SetStyle(this);

            DataSource = this;

            HeaderView = Create<WorkoutSearchHeaderView>();
            HeaderView.name = nameof(HeaderView);
            HeaderView.CloseButton.OnClick.AddListener(() =>
            {
                BackButtonClicked?.Invoke();
            });
            HeaderView.SearchTextChanged = Controller.SearchTextChanged;
            HeaderView.SearchEnterPressed = Controller.SearchEnterPressed;
            HeaderView.SetResultsLabel(0);
        }

        public void UpdateView(IReadOnlyList<WorkoutData> workouts)
        {
            // Taken from the current Width before the data is stored, so the row count and item
            // layout match the width at the time of the update.
            columnCount = GetColumnCount();

            if (workouts == null)
            {
                this.workouts = null;

                ShowError();
            }
            else if (workouts.Count == 0)
            {
                this.workouts = new List<WorkoutData>();

                ShowNoData();
            }
            else
            {
                this.workouts = SortWorkouts(workouts);

                HideEmptyState();
            }

            // With an error or placeholders the label shows 0. For example, a placeholder array of
            // 7 nulls gives 0, and 12 real workouts give 12.
            if (this.workouts != null && !ArePlaceholdersDisplayed())
            {
                HeaderView.SetResultsLabel(workouts.Count);
            }
            else
            {
                HeaderView.SetResultsLabel(0);
            }

            ReloadData();
            ScrollToTop(false);
            LayoutChildrenIfNeeded();
        }

        private bool ArePlaceholdersDisplayed()
        {
            // Must be called only when workouts is not null; any null entry counts as a
            // placeholder.
            return workouts.Any(w => w == null);
        }

        private void ShowError()
        {
            // Does nothing if an error view is already shown. Otherwise it clears any no-data view
            // first, so only one empty state exists at a time.
            if (ErrorView != null)
            {
                return;
            }
            HideEmptyState();
            ErrorView = Create<ErrorView>(HeaderView.transform);
            // The retry button starts the search again through the controller and removes the
            // error view straight away.
            ErrorView.SetButtonAction(() =>
            {
                Controller.Retry();
                HideEmptyState();
            });
            ErrorView.TrimSize();
            ErrorDisplayedChanged?.Invoke();
            NeedsLayoutChildren = true;
        }

        private void ShowNoData()
        {
            if (noDataView != null)
            {
                return;
            }
            HideEmptyState();
            noDataView = Create<NoDataView>(HeaderView.transform);
            noDataView.SetLabel(I18n.Workout.Get("noWorkoutsToDisplay"));
            noDataView.TrimSize();
            NeedsLayoutChildren = true;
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
        /// Subtracts both side insets, adds back one gap, divides by 412 and rounds, with at least
        /// 1 column. Width 1920 gives 1648 / 412 = 4 columns, and Width 400 gives 128 / 412, which
        /// rounds to 0 and becomes 1.
        /// </summary>
        public int GetColumnCount()
        {
            var unclipped = Width - SideInset * 2 + HorizontalSpace;
            var columns = unclipped / 412f;
            return Mathf.Max(1, Mathf.RoundToInt(columns));
        }

        #region DataSource

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            // The header view is kept by this class and reused, so the list must not destroy it.
            autoDestroy = false;
            return HeaderView;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return HeaderHeight;
        }

        /// <summary>
        /// Reuses a recycled row when one is available. It adds or destroys cards until the row
        /// holds exactly columnCount, then fills each slot from index row * columnCount + i. With
        /// 10 workouts and 4 columns, row 2 shows indices 8 and 9 and hides slots 10 and 11.
        /// </summary>
        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            var item = GetRecycledItem(ItemRecycleId) as WorkoutListViewItem;
            if (item == null)
            {
                item = Create<WorkoutListViewItem>();
                item.RecycleId = ItemRecycleId;
                item.AutoDestroy = true;
                item.Space = HorizontalSpace;
            }

            while (item.Count < columnCount)
            {
                // Created under the list; Add then moves it under the row.
                var workoutView = Create<WorkoutCardSmall>(transform);
                item.Add(workoutView);
                item.NeedsLayoutChildren = true;
            }

            while (item.Count > columnCount)
            {
                var workoutView = item.GetLast();
                Destroy(workoutView.gameObject);
                item.Remove(workoutView);
                item.NeedsLayoutChildren = true;
            }

            var workoutWidth = GetWorkoutViewWidth(columnCount);
            for (var i = 0; i < columnCount; i++)
            {
                var workoutOffset = row * columnCount + i;
                var workoutView = item.Get(i);
                workoutView.Width = workoutWidth;
                if (this.workouts != null)
                {
                    if (workoutOffset < this.workouts.Count)
                    {
                        workoutView.Hidden = false;
                        var workout = this.workouts[workoutOffset];
                        SetWorkoutViewData(workoutView, workout, workoutOffset);
                    }
                    else
                    {
                        workoutView.Hidden = true;
                    }
                }
            }

            return item;
        }

        private void SetWorkoutViewData(WorkoutCardSmall workoutView, WorkoutData workoutData, int offset)
        {
            // Recycled cards would otherwise keep the click handler of the workout they showed
            // before. Placeholder cards get no handler, so they cannot be selected.
            workoutView.OnClick.RemoveAllListeners();
            if (workoutData != null)
            {
                workoutView.OnClick.AddListener(() =>
                {
                    WorkoutSelected?.Invoke(workoutData);
                });
            }
            workoutView.Set(workoutData, offset);
        }

        /// <summary>
        /// Splits the inner width into equal cards with HorizontalSpace between them; Width 1920
        /// with 4 columns gives (1600 - 144) / 4 = 364.
        /// </summary>
        private float GetWorkoutViewWidth(int columnCount)
        {
            return (Width - SideInset * 2 - (columnCount - 1) * HorizontalSpace) / columnCount;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return 224f;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            if (this.workouts == null)
            {
                return 0;
            }
            // Rounds up so that a partly filled last row still appears: 10 workouts in 4 columns
            // give 3 rows. workouts is null until UpdateView has set columnCount, so the default
            // column count of zero is never used here.
            return (int) Math.Ceiling((float) this.workouts.Count / columnCount);
        }

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        public void UpdateItem(UIListView listView, int section, int row)
        {

        }

        #endregion

        /// <summary>
        /// Sorts by name only when there are no placeholders, because the key selector reads
        /// w.Name, which a null entry cannot provide. Placeholder lists keep their order.
        /// </summary>
        private List<WorkoutData> SortWorkouts(IEnumerable<WorkoutData> workouts)
        {
            if (workouts.Any(w => w == null))
            {
                return workouts.ToList();
            }
            return workouts.OrderBy(w => w.Name).ToList();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (ErrorView != null)
            {
                // Centred on the header and 20 units below its bottom, which puts the empty state
                // above where the first row would be.
                ErrorView.CenterX = HeaderView.Width * 0.5f;
                ErrorView.Top = HeaderView.Height + 20f;
            }
            if (noDataView != null)
            {
                noDataView.CenterX = HeaderView.Width * 0.5f;
                noDataView.Top = HeaderView.Height + 20f;
            }
        }
    }
}
