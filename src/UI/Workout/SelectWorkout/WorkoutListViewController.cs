/*
 * Runs a debounced workout search for WorkoutListView. Each text change records the text, cancels
 * any running search and restarts a 500 ms countdown. Update counts the timer down every frame and
 * starts a search once the text has changed, has at least 3 characters, no search is running and
 * the timer has reached zero. A search first shows placeholders, then awaits
 * WorkoutManager.SearchWorkouts. It applies the results only if the search succeeded and the text
 * has not changed since it began.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Workout;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
    public class WorkoutListViewController : ViewController
    {
        private static readonly TimeSpan TimeoutDuration = TimeSpan.FromMilliseconds(500);

        private const int SearchMinimumLength = 3;

        private WorkoutListView view;
        private WorkoutManager workoutManager;

        private CancellationTokenSource cancellationSource;
        private IReadOnlyList<WorkoutData> workouts;
        private Task<IReadOnlyList<WorkoutData>> searchTask;
        private string searchText;
        private bool searchTextChanged;
        /// <summary>
        /// Seconds left before a pending search may start. Update lowers it, and it stops at zero.
        /// </summary>
        private float timeout;

        public Action SearchStarted { get; set; }
        public Action SearchFinished { get; set; }

        public bool Searching => searchTask != null && !searchTask.IsCompleted;

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<WorkoutListView>();
            workoutManager = Caliburn.Micro.IoC.Get<WorkoutManager>();
        }

        public WorkoutListViewController()
        {
            // Starts at the full 0.5 seconds.
            timeout = (float) TimeoutDuration.TotalSeconds;
        }

        private void Update()
        {
            timeout = Mathf.Max(0, timeout - Time.deltaTime);
            SearchCheck();
        }

        private void SearchCheck()
        {
            // The changed flag is checked first, so searchText is not read while it is still null,
            // before any text has arrived.
            if (!searchTextChanged || searchText.Length < SearchMinimumLength)
            {
                return;
            }
            if (Searching)
            {
                return;
            }
            if (timeout > 0)
            {
                return;
            }
            // Cleared before the search starts so one change leads to one search. Text typed while
            // a search is running sets it again, and a new search follows once the current task
            // completes.
            searchTextChanged = false;

            Search();
        }

        private async void Search()
        {
            if (Searching)
            {
                return;
            }

            // Shows an array of nulls as placeholder cards; with 4 columns this is 7 placeholders.
            workouts = new WorkoutData[GetPlaceholderCount()];
            UpdateView();
            SearchStarted?.Invoke();

            var text = searchText;
            // SearchTextChanged cancels through this source. The cancelled task ends in
            // OperationCanceledException, which is ignored below.
            cancellationSource = new CancellationTokenSource();
            searchTask = workoutManager.SearchWorkouts(text, cancellationSource.Token);
            IReadOnlyList<WorkoutData> results = null;
            var succeeded = false;
            try
            {
                results = await searchTask;
                succeeded = true;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            if (cancellationSource != null)
            {
                cancellationSource.Dispose();
                cancellationSource = null;
            }
            // The component may be destroyed during the await, so nothing touches callbacks or the
            // view after that.
            if (IsDestroyed)
            {
                return;
            }
            SearchFinished?.Invoke();

            // A failed or cancelled search, or one for text that has since changed, leaves the
            // view as it is.
            if (succeeded && string.Equals(text, searchText))
            {
                this.workouts = results;
                UpdateView();
            }
        }

        private int GetPlaceholderCount()
        {
            // Enough placeholders for one full row and one row short by a single card.
            return view.GetColumnCount() * 2 - 1;
        }

        private void CancelSearch()
        {
            cancellationSource?.Cancel();
        }

        private void UpdateView()
        {
            view.UpdateView(workouts);
        }

        public void SearchTextChanged(string text)
        {
            if (string.Equals(searchText, text))
            {
                return;
            }

            searchText = text;
            searchTextChanged = true;
            CancelSearch();

            // Text shorter than 3 characters shows the no-data state right away. The changed flag
            // stays set, but SearchCheck ignores it until the text is long enough again.
            if (searchText.Length < SearchMinimumLength)
            {
                workouts = new WorkoutData[0];
                UpdateView();
                return;
            }

            timeout = (float) TimeoutDuration.TotalSeconds;
        }

        /// <summary>
        /// Enter while the input has focus zeroes the countdown, so the next Update searches at
        /// once if the other conditions hold.
        /// </summary>
        public void SearchEnterPressed(bool focused)
        {
            if (focused)
            {
                timeout = 0;
            }
        }

        /// <summary>
        /// Skips the debounce timer. Search does nothing while another search is running.
        /// </summary>
        public void Retry()
        {
            if (searchText.Length >= SearchMinimumLength)
            {
                Search();
            }
        }
    }
}
