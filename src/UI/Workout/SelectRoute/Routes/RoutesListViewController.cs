/*
 * Decides what the route grid shows and feeds it through RoutesListView.UpdateView: stored
 * categories and routes, placeholder cards while a stale empty store is refreshed, search results,
 * or null for the error view. LoadRoutes reads the categories and then LoadCategory the routes;
 * either may instead wait for a refresh message, which the Handle methods act on only while the
 * matching waiting flag is set. Typing feeds SearchTextChanged, and Update starts a search once
 * the countdown runs out; Search cancels any earlier one and shows a result only for the current
 * text and token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Category;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.User;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectRoute.Routes
{
    /// <summary>
    /// Fills the route list: the categories of the active sport as tabs, the routes of the selected
    /// one (waiting for the refresh when the stored list is stale and empty), and a debounced name
    /// search within the selected category once the text has SearchMinimumLength characters.
    /// </summary>
    public class RoutesListViewController : ViewController,
        IHandle<RouteCategoriesRefreshedMessage>,
        IHandle<RoutesInfoRefreshedMessage>
    {
        /// <summary>
        /// Seconds without typing before a search starts.
        /// </summary>
        private const float SearchTimeout = 0.5f;
        private const int SearchMinimumLength = 3;

        private RoutesListView view;
        private RouteManager routeManager;
        private IUserManager userManager;

        private List<CategoryData> categories = new List<CategoryData>();
        private int categoryIndex = -1;
        private bool waitingForCategories;
        private bool waitingForRoutes;

        private string searchText = string.Empty;
        private bool searchTextChanged;
        private float timeout = SearchTimeout;
        private CancellationTokenSource searchCancellation;
        private Task<IReadOnlyList<RouteInfoData>> searchTask;

        public Action SearchRoutesStarted { get; set; }
        public Action SearchRoutesFinnished { get; set; }
        public Action LoadRoutesStarted { get; set; }
        public Action LoadRoutesFinished { get; set; }

        /// <summary>
        /// True while a search task is still running; Update holds further searches until it ends.
        /// </summary>
        private bool Searching => searchTask != null && !searchTask.IsCompleted;

        /// <summary>
        /// 0 stands for no valid category.
        /// </summary>
        private int CategoryId => categoryIndex >= 0 && categoryIndex < categories.Count ? categories[categoryIndex].Id : 0;

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<RoutesListView>();
            routeManager = IoC.Get<RouteManager>();
            userManager = IoC.Get<IUserManager>();
        }

        private void Update()
        {
            // Example: typing "tun" and then "tunn" 0.2 s later resets the countdown, so one
            // search runs 0.5 s after the last key. Text changed during a running search keeps the
            // flag set, and another search starts once the task completes.
            timeout = Mathf.Max(0, timeout - Time.deltaTime);
            if (searchTextChanged && searchText.Length >= SearchMinimumLength && !Searching && timeout <= 0)
            {
                searchTextChanged = false;
                Search();
            }
        }

        public void LoadRoutes()
        {
            LoadRoutesStarted?.Invoke();
            categories = routeManager.GetCategories(out var expired).ToList();
            // Stale and empty: RouteCategoriesRefreshedMessage later brings the categories and
            // calls LoadRoutes again.
            waitingForCategories = categories.Count == 0 && expired;
            if (waitingForCategories)
            {
                ShowPlaceholders();
                return;
            }

            var lastCategoryId = routeManager.GetLastSelectedRouteFilter()?.CategoryId;
            // No saved filter or an unknown id gives -1 from FindIndex, which becomes the first
            // category.
            categoryIndex = Mathf.Max(0, categories.FindIndex(c => c.Id == lastCategoryId));
            view.SetCategories(categories.ToArray(), categoryIndex);
            LoadCategory();
        }

        public void SelectCategory(int index)
        {
            categoryIndex = index;
            // Saved even for an out-of-range index, where CategoryId is 0.
            routeManager.SaveLastSelectedCategoryId(CategoryId);
            // With a search active, the tab switch reruns it in the new category instead of
            // loading that category's routes.
            if (searchText.Length >= SearchMinimumLength)
            {
                Search();
                return;
            }

            LoadRoutesStarted?.Invoke();
            LoadCategory();
        }

        private void LoadCategory()
        {
            var expired = false;
            // No categories gives an empty list, which the view shows as the no-routes note.
            var routes = categories.Count == 0 ? new List<RouteInfoData>() : routeManager.GetRoutesInfo(CategoryId, out expired);
            // A stale empty list is being refreshed; its routes come with RoutesInfoRefreshedMessage.
            waitingForRoutes = routes.Count == 0 && expired;
            if (waitingForRoutes)
            {
                ShowPlaceholders();
                return;
            }

            UpdateView(routes);
            LoadRoutesFinished?.Invoke();
        }

        private async void Search()
        {
            // A new search cancels the previous one, whose result is then dropped further down.
            searchCancellation?.Cancel();
            SearchRoutesStarted?.Invoke();
            ShowPlaceholders();

            // Captured so a result for older text can be told apart from the current text.
            var text = searchText;
            var cancellation = searchCancellation = new CancellationTokenSource();
            var filter = new RouteSearchFilter { CategoryId = CategoryId, Name = text };
            IReadOnlyList<RouteInfoData> results;
            try
            {
                searchTask = routeManager.SearchRoutes(filter, cancellation.Token);
                results = await searchTask;
            }
            catch (Exception e)
            {
                log.Warn(e, "Route search failed: " + e.Message);
                // A failed search shows the error view through UpdateView(null).
                results = null;
            }

            // A cancelled search returns here whether its task threw or finished; a destroyed
            // controller has no view to update.
            if (IsDestroyed || cancellation.IsCancellationRequested)
            {
                return;
            }

            SearchRoutesFinnished?.Invoke();
            // Text that changed while this search ran is left to the next search Update starts.
            if (string.Equals(text, searchText))
            {
                UpdateView(results);
            }
        }

        public void SearchTextChanged(string text)
        {
            text = text ?? string.Empty;
            if (string.Equals(searchText, text))
            {
                return;
            }

            searchText = text;
            searchTextChanged = true;
            timeout = SearchTimeout;
            // Below the minimum the pending search is cancelled and the category's routes come
            // back at once, without the countdown.
            if (searchText.Length < SearchMinimumLength)
            {
                // Back from a search, the grid shows the selected category again.
                searchCancellation?.Cancel();
                LoadCategory();
            }
        }

        public void SearchEnterPressed(bool focused)
        {
            if (focused)
            {
                // Enter skips the rest of the countdown; Update still needs the minimum length.
                timeout = 0;
            }
        }

        public void Retry()
        {
            // Retries the search when the text is long enough for one, else the whole load.
            if (searchText.Length >= SearchMinimumLength)
            {
                Search();
            }
            else
            {
                LoadRoutes();
            }
        }

        private void ShowPlaceholders()
        {
            // The nulls become placeholder cards: 4 columns give 7, one full row and three more
            // fading.
            view.UpdateView(new RouteInfoData[view.GetRouteColumnCount() * 2 - 1], UnitSystemOfUser());
        }

        private void UpdateView(IReadOnlyList<RouteInfoData> routes)
        {
            view.UpdateView(routes, UnitSystemOfUser());
        }

        private UnitSystem UnitSystemOfUser()
        {
            // No user gives the enum's default value.
            return userManager.GetUser()?.UnitSystem ?? default(UnitSystem);
        }

        public void Handle(RouteCategoriesRefreshedMessage message)
        {
            // Only a load that found the categories stale and empty waits for this.
            if (IsDestroyed || !waitingForCategories)
            {
                return;
            }

            waitingForCategories = false;
            if (message.Categories == null)
            {
                UpdateView(null);
                LoadRoutesFinished?.Invoke();
                return;
            }

            // Reloads from the store, which now holds the refreshed categories.
            LoadRoutes();
        }

        public void Handle(RoutesInfoRefreshedMessage message)
        {
            // A shown search result stays; the refreshed routes show once the search text is cleared.
            if (IsDestroyed || !waitingForRoutes || message.CategoryId != CategoryId || searchText.Length >= SearchMinimumLength)
            {
                return;
            }

            waitingForRoutes = false;
            // A failed refresh shows the error view.
            if (message.RoutesInfo == null)
            {
                UpdateView(null);
                LoadRoutesFinished?.Invoke();
                return;
            }

            LoadCategory();
        }
    }
}
