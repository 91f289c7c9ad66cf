using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using Sydenor.Backend.Category;
using Sydenor.Backend.User;
using Sydenor.Backend.Workout;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Workout.FlashMessage;
using Sydenor.UI.Workout.WorkoutDetail;
using PeldaRia.UI;
using I18n = Sydenor.I18n;

namespace Sydenor.UI.Workout.SelectWorkout
{
    /// <summary>
    /// Fills the workout library: the categories as tabs and the workouts of the selected one
    /// (the stored list, replaced by the refresh when it is stale). A chosen workout can be
    /// made a favourite or opened in the detail screen.
    /// </summary>
    public class SelectWorkoutScreenController : BaseScreenController,
        IHandle<WorkoutCategoriesRefreshedMessage>,
        IHandle<WorkoutsCategoryItemsRefreshedMessage>
    {
        private SelectWorkoutScreenBase screen;
        private WorkoutManager workoutManager;

        private List<CategoryData> categories = new List<CategoryData>();
        private int categoryIndex = -1;
        private bool waitingForWorkouts;
        private WorkoutData selectedWorkout;
        private IReadOnlyList<CategoryData> pendingCategories;
        private bool showingSearch;

        private int CategoryId => categoryIndex >= 0 && categoryIndex < categories.Count ? categories[categoryIndex].Id : -1;

        protected override void Awake()
        {
            base.Awake();

            screen = GetScreen<SelectWorkoutScreenBase>();
            workoutManager = IoC.Get<WorkoutManager>();
            SetCrashHandlerScreenName("SelectWorkout");
        }

        protected override void Start()
        {
            base.Start();

            SetCategories(workoutManager.GetCategories(out var expired));
            if (categories.Count == 0 && expired)
            {
                screen.ShowLoadingIndicator(I18n.Workout.Get("loadingWorkouts"));
            }
        }

        private void SetCategories(IReadOnlyList<CategoryData> newCategories)
        {
            // The selected category stays selected when the list changes, else the first one is;
            // shown search results stay.
            var selectedId = CategoryId;
            categories = newCategories.ToList();
            categoryIndex = Math.Max(0, categories.FindIndex(c => c.Id == selectedId));
            screen.SetCategories(categories.Select(c => c.Name.ToUpper()).ToArray(), categoryIndex);
            if (!showingSearch)
            {
                ShowCategory();
            }
        }

        public void SelectCategory(int index)
        {
            categoryIndex = index;
            ShowCategory();
        }

        private void ShowCategory()
        {
            showingSearch = false;
            if (categories.Count == 0)
            {
                screen.SetWorkouts(new List<WorkoutData>());
                return;
            }

            var workouts = workoutManager.GetCategoryItems(CategoryId, out var expired);
            waitingForWorkouts = workouts.Count == 0 && expired;
            screen.SetWorkouts(waitingForWorkouts ? new WorkoutData[7] : workouts);
        }

        /// <summary>
        /// A cleared search field shows the selected category again; other text shows the search.
        /// </summary>
        public void SearchTextChanged(string text)
        {
            showingSearch = true;
            if (string.IsNullOrEmpty(text))
            {
                ShowCategory();
            }
        }

        /// <summary>
        /// Lists carry workouts without their intervals, so the chosen one is loaded whole first.
        /// </summary>
        public async void SelectWorkout(WorkoutData workout)
        {
            screen.ShowLoadingIndicator();
            var loaded = await workoutManager.GetFreshWorkoutAsync(workout.Id, CancellationToken.None);
            if (IsDestroyed)
            {
                return;
            }

            screen.HideLoadingIndicator();
            if (loaded == null)
            {
                WorkoutFlashMessageFactory.CreateError(I18n.Other.Get("anErrorHasOccured")).Show();
                return;
            }
            ShowSelectedWorkout(loaded);
        }

        private void ShowSelectedWorkout(WorkoutData workout)
        {
            selectedWorkout = workout;
            screen.ShowSelectedWorkout(workout);
        }

        public void ShowWorkoutDetail()
        {
            var detailScreen = UIScreen.CreateScreen<WorkoutDetailScreenBase, WorkoutDetailScreenDesktop,
                WorkoutDetailScreenMobile, WorkoutDetailScreenDesktop>();
            // An FTP test starts from the user's FTP, which the detail shows as its target.
            int? targetFtp = selectedWorkout.IsFtpTest() ? IoC.Get<IUserManager>().GetUser().Ftp : (int?)null;
            detailScreen.Controller.Set(selectedWorkout, CategoryId, targetFtp);
            ScreensController.Push(detailScreen);
        }

        public async void ToggleFavourite()
        {
            var workout = selectedWorkout;
            try
            {
                if (workout.IsFavourite)
                {
                    await workoutManager.RemoveFromFavourites(workout.Id);
                }
                else
                {
                    await workoutManager.AddToFavourites(workout.Id);
                }
                workout = await workoutManager.GetFreshWorkoutAsync(workout.Id, CancellationToken.None) ?? workout;
            }
            catch (Exception e)
            {
                log.Warn(e, "Favourite of workout " + workout.Id + " cannot be changed: " + e.Message);
                WorkoutFlashMessageFactory.CreateError(I18n.Other.Get("anErrorHasOccured")).Show();
            }

            if (IsDestroyed || selectedWorkout.Id != workout.Id)
            {
                return;
            }
            ShowSelectedWorkout(workout);
        }

        public override void OnAppear(bool pushed)
        {
            base.OnAppear(pushed);

            if (pendingCategories != null)
            {
                SetCategories(pendingCategories);
                pendingCategories = null;
            }
            else if (waitingForWorkouts)
            {
                ShowCategory();
            }
        }

        public void Handle(WorkoutCategoriesRefreshedMessage message)
        {
            if (IsDestroyed || message.Categories == null)
            {
                return;
            }

            screen.HideLoadingIndicator();
            // Views are not built under a screen that another one covers; the tabs change when it
            // appears again.
            if (!screen.Active)
            {
                pendingCategories = message.Categories;
                return;
            }
            SetCategories(message.Categories);
        }

        public void Handle(WorkoutsCategoryItemsRefreshedMessage message)
        {
            // The shown category takes each refreshed list (a favourite added or removed changes
            // the favourites); a failed refresh only replaces the placeholders. A search's results
            // stay until a category is shown again.
            if (IsDestroyed || message.CategoryId != CategoryId || !screen.Active || showingSearch || (message.Data == null && !waitingForWorkouts))
            {
                return;
            }

            waitingForWorkouts = false;
            screen.SetWorkouts(message.Data);
        }
    }
}
