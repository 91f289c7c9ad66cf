/*
 * Builds the workout library screen and hands every user action to a
 * SelectWorkoutScreenController, which answers through SetCategories, SetWorkouts and
 * ShowSelectedWorkout. The controller is added in Awake because Initialize binds its methods to
 * the tab bar, list, card and button callbacks. LayoutChildren stacks the views from the top: the
 * tab bar, then the big card and favourite button when shown, then the list in whatever height is
 * left. Setters that change what is shown set NeedsLayoutChildren, so positions are recomputed on
 * the next layout pass.
 */
using System.Collections.Generic;
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.Common.TabBar;
using PeldaRia.UI;
using UnityEngine;
using I18n = Sydenor.I18n;

namespace Sydenor.UI.Workout.SelectWorkout
{
    /// <summary>
    /// Workout library shared by all platforms: the category tabs, the searchable card grid of the
    /// selected category, and above the grid the big card of the chosen workout with its
    /// favourite button. A click on the big card opens the workout's detail.
    /// </summary>
    public class SelectWorkoutScreenBase : BaseWorkoutScreen
    {
        /// <summary>
        /// Left offset in pixels for the tab bar and the big card; the list itself spans the full
        /// width.
        /// </summary>
        private const float SideInset = 160f;

        public override string DisplayName => I18n.Workout.Get("workoutsLabel").ToUpper();

        protected SelectWorkoutScreenController controller;

        protected TabBarView categoriesTabBar;
        protected WorkoutListView workoutListView;
        protected WorkoutCardBig selectedWorkoutCard;
        protected UIButton favouriteButton;

        protected override void Awake()
        {
            base.Awake();

            // Created in Awake so that it already exists when Initialize binds its methods to view
            // callbacks.
            controller = this.AddComponent<SelectWorkoutScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            categoriesTabBar = Create<TabBarView>(transform, nameof(categoriesTabBar));
            categoriesTabBar.TabSelectedAction = controller.SelectCategory;

            workoutListView = Create<WorkoutListView>(transform, nameof(workoutListView));
            workoutListView.BackButtonClicked = Close;
            workoutListView.WorkoutSelected = controller.SelectWorkout;
            // The header's existing handler is captured and called first, so the header's own
            // reaction to typing still runs before the controller filters the list.
            var searchTextChanged = workoutListView.HeaderView.SearchTextChanged;
            workoutListView.HeaderView.SearchTextChanged = text =>
            {
                searchTextChanged(text);
                controller.SearchTextChanged(text);
            };

            selectedWorkoutCard = Create<WorkoutCardBig>(transform, nameof(selectedWorkoutCard));
            selectedWorkoutCard.OnClick.AddListener(controller.ShowWorkoutDetail);
            // The card and the favourite button stay hidden until the first ShowSelectedWorkout,
            // so at first LayoutChildren puts the list directly under the tabs.
            selectedWorkoutCard.Hidden = true;

            favouriteButton = ButtonFactory.Workouts.CreateBlack(transform);
            favouriteButton.name = nameof(favouriteButton);
            favouriteButton.OnClick.AddListener(controller.ToggleFavourite);
            favouriteButton.Hidden = true;
        }

        public void SetCategories(string[] names, int selectedIndex)
        {
            categoriesTabBar.SetTabs(names);
            categoriesTabBar.SelectTab(selectedIndex);
            // Flags a relayout so the card and list are placed again below the tab bar with its
            // new tabs.
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Null shows the error view, null entries placeholders (see WorkoutListView.UpdateView).
        /// </summary>
        public void SetWorkouts(IReadOnlyList<WorkoutData> workouts)
        {
            workoutListView.UpdateView(workouts);
        }

        public void ShowSelectedWorkout(WorkoutData workout)
        {
            selectedWorkoutCard.Hidden = false;
            selectedWorkoutCard.Set(workout, 0);
            favouriteButton.Hidden = false;
            // The label follows IsFavourite: the remove text for a favourite and the add text
            // otherwise; the width is recomputed because the two texts differ in length.
            favouriteButton.Text = I18n.Other.Get(workout.IsFavourite ? "activityDetailRemoveLabel" : "activityDetailAddToFavouritesLabel");
            favouriteButton.SetPreferredWidth();
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // top tracks the next free y: each row adds a 24-pixel gap below itself.
            categoriesTabBar.Position = new Vector2(SideInset, topBar.Bottom + 24);
            var top = categoriesTabBar.Bottom + 24;

            if (!selectedWorkoutCard.Hidden)
            {
                selectedWorkoutCard.Position = new Vector2(SideInset, top);
                // The button sits 48 pixels right of the card, aligned with the card's top edge.
                favouriteButton.Left = selectedWorkoutCard.Right + 48;
                favouriteButton.Top = top;
                top = selectedWorkoutCard.Bottom + 24;
            }

            // The list takes all the height left below top; for example, Height 1080 and top 400
            // give a 680-pixel list, with its content as wide as the screen.
            workoutListView.Size = new Vector2(Width, Height - top);
            workoutListView.Content.Width = Width;
            workoutListView.Position = new Vector2(0, top);
        }
    }
}
