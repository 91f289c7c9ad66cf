/*
 * Extends the library screen with a keyboard and controller focus graph, which UpdateNavigation
 * rebuilds from scratch. The rebuild runs after Start, after each layout, when the list's visible
 * items or its error state change, and when the top bar asks for it. On Android and iOS,
 * Initialize returns before the UINavigation component is added, so navigation stays null and
 * every rebuild returns at once. Down from the top bar's close button, the graph runs to the
 * list's close button, then the big card and favourite button when shown, then the search field,
 * then the card grid or the error button. The search field is the default focus.
 */
using System;
using System.Linq;
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;

namespace Sydenor.UI.Workout.SelectWorkout
{
    /// <summary>
    /// Adds keyboard and controller navigation: the list's close button and search field, the
    /// chosen workout's card and favourite button, then the visible cards row by row. Nothing is
    /// set up on Android or iOS.
    /// </summary>
    public class SelectWorkoutScreenDesktop : SelectWorkoutScreenBase
    {
        private UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();

            if (controller.BuildConfig.IsAndroid || controller.BuildConfig.IsIOs)
            {
                return;
            }

            // All these hooks point at the same rebuild; each one marks a moment when focusable
            // views may have appeared or gone.
            workoutListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            workoutListView.ErrorDisplayedChanged = UpdateNavigation;
            navigation = this.AddComponent<UINavigation>();
            topBar.UpdateNavigationAction = UpdateNavigation;
        }

        protected override void Start()
        {
            base.Start();

            UpdateNavigation();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // A layout can show or hide the big card, so the graph is rebuilt after the base
            // layout has placed the views.
            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            if (navigation == null)
            {
                return;
            }

            // Every node is added again on each rebuild, so links to views that are now hidden
            // disappear with the clear.
            navigation.Clear();
            // Only the top bar's close button node and its region flag are used; when the flag is
            // set, the graph holds only what the top bar added.
            var (_, _, _, closeButtonNode, systemNavRegion) = topBar.UpdateNavigation(navigation);
            if (systemNavRegion)
            {
                return;
            }

            var contentCloseButtonNode = navigation.Add(workoutListView.HeaderView.CloseButton.ButtonComponent);
            var searchInputNode = navigation.Add(workoutListView.HeaderView.SearchInput.InputFieldComponent);
            // The top bar may give no close button node, and then the list's close button has no
            // link upwards.
            if (closeButtonNode)
            {
                closeButtonNode.Down(contentCloseButtonNode);
                contentCloseButtonNode.Up(closeButtonNode);
            }

            Node aboveSearchNode = contentCloseButtonNode;
            if (!selectedWorkoutCard.Hidden)
            {
                var cardNode = navigation.Add(selectedWorkoutCard.ButtonComponent);
                var favouriteNode = navigation.Add(favouriteButton.ButtonComponent);
                // The card and the favourite button share the same up and down neighbours, so a
                // vertical move from either lands in the same place.
                cardNode.Right(favouriteNode).Up(contentCloseButtonNode).Down(searchInputNode);
                favouriteNode.Left(cardNode).Up(contentCloseButtonNode).Down(searchInputNode);
                contentCloseButtonNode.Down(cardNode);
                aboveSearchNode = cardNode;
            }
            else
            {
                contentCloseButtonNode.Down(searchInputNode);
            }

            Node belowSearchNode;
            if (workoutListView.ErrorView == null)
            {
                // Each list item is one row of cards; hidden and placeholder cards are skipped and
                // rows left empty are dropped, so the indices below count only focusable cards.
                var rows = workoutListView.VisibleItems.OfType<WorkoutListViewItem>()
                    .Select(item => Enumerable.Range(0, item.Count).Select(item.Get)
                        .Where(card => !card.Hidden && !card.IsPlaceholder)
                        .Select(card => navigation.Add(card.ButtonComponent)).ToList())
                    .Where(row => row.Count > 0).ToList();
                // Example: with rows of 4 and 2 cards, the card in column 3 of the first row goes
                // down to column 1, the last card of the second row. The first row goes up to the
                // search field, and the last row has no down link.
                for (var r = 0; r < rows.Count; r++)
                {
                    for (var c = 0; c < rows[r].Count; c++)
                    {
                        // Up and down keep the column, or take the last card of a shorter row.
                        rows[r][c]
                            .Left(c > 0 ? rows[r][c - 1] : null)
                            .Right(c < rows[r].Count - 1 ? rows[r][c + 1] : null)
                            .Up(r > 0 ? rows[r - 1][Math.Min(c, rows[r - 1].Count - 1)] : searchInputNode)
                            .Down(r < rows.Count - 1 ? rows[r + 1][Math.Min(c, rows[r + 1].Count - 1)] : null);
                    }
                }
                // Null when no focusable card exists, which leaves the search field with no down
                // link.
                belowSearchNode = rows.FirstOrDefault()?.FirstOrDefault();
            }
            else
            {
                // In the error state, the error view's button is the only node below the search
                // field.
                belowSearchNode = navigation.Add(workoutListView.ErrorView.GetButton().ButtonComponent);
                belowSearchNode.Up(searchInputNode);
            }

            searchInputNode.Up(aboveSearchNode).Down(belowSearchNode);
            // The graph's links are only applied by UpdateTopology, so it must come after every
            // Add and link.
            navigation.Default = searchInputNode;
            navigation.UpdateTopology();
        }
    }
}
