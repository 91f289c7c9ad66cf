/*
 * Adds focus navigation for keyboard or controller on desktop builds. It turns the top bar, the
 * filter header and the visible route cards into a grid of linked UINavigation nodes. On Android
 * and iOS builds Initialize returns before the navigation component is created, which turns every
 * navigation method into a no-op through its null check. The graph is cleared and built again
 * whenever the visible items change, the error view appears or disappears, the top bar asks for
 * it, the screen starts, or a search or load finishes.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Workout.SelectRoute.Routes;
using UnityEngine.Events;

namespace Sydenor.UI.Workout.SelectRoute
{
    public class SelectRouteScreenDesktop : SelectRouteScreenBase
    {
        private UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();

            if (controller.BuildConfig.IsAndroid || controller.BuildConfig.IsIOs)
            {
                // Returning here skips the listeners and the UINavigation, so navigation stays
                // null on mobile builds.
                return;
            }

            routeListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            routeListView.ErrorDisplayedChanged = UpdateNavigation;

            navigation = this.AddComponent<UINavigation>();

            topBar.UpdateNavigationAction = UpdateNavigation;
        }

        public override PeldaRia.UI.UIScrollView GetMainScrollView()
        {
            return routeListView;
        }

        protected override void Start()
        {
            base.Start();

            UpdateNavigation();
        }

        /// <summary>
        /// Drops the current focus before rebuilding, because the old focused card may no longer be
        /// among the visible items.
        /// </summary>
        public override void ResetNavigation()
        {
            if (navigation == null)
            {
                return;
            }

            navigation.Deselect();
            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            if (navigation == null)
            {
                return;
            }

            // Each rebuild begins with an empty graph, so no links to cards that have been
            // scrolled away or removed remain.
            navigation.Clear();

            // Only the top bar's close button node and its region flag are used here. When the
            // flag is set, the graph ends with the top bar's nodes and no content nodes are added.
            var (_, _, _, closeButtonNode, systemNavRegion) = topBar.UpdateNavigation(navigation);
            if (systemNavRegion)
            {
                return;
            }

            var contentCloseButtonNode = navigation.Add(routeListView.FilterHeader.CloseButton.ButtonComponent);
            var searchInputNode = navigation.Add(routeListView.FilterHeader.SearchInput.InputFieldComponent);

            // The close button node is tested as a truth value, so the vertical link between the
            // two close buttons is made only when the top bar produced one.
            if (closeButtonNode)
            {
                closeButtonNode.Down(contentCloseButtonNode);
                contentCloseButtonNode.Up(closeButtonNode);
            }

            Node belowSearchNode;
            if (routeListView.ErrorView == null)
            {
                var cardNodes = new List<Node>();
                // Hidden cards and placeholder cards are left out, so focus can land only on real
                // routes. The result is a flat list in visual order, row by row.
                foreach (RouteViewsListViewItem routeViewsItem in routeListView.VisibleItems)
                {
                    for (var i = 0; i < routeViewsItem.Count; i++)
                    {
                        var cardView = routeViewsItem.Get(i);
                        if (cardView.Hidden || cardView.IsPlaceholder)
                        {
                            continue;
                        }

                        cardNodes.Add(navigation.Add(cardView.ButtonComponent));
                    }
                }

                belowSearchNode = cardNodes.FirstOrDefault();
                var lastNode = cardNodes.LastOrDefault();

                // Each card's index is turned into a grid position. For example, with 3 columns, 7
                // cards and 3 visible rows, card 4 sits in row 1, column 1 and links left to 3,
                // right to 5, up to 1, and down to the last card, because index 7 does not exist.
                // Card 6 sits in row 2, column 0 and links only up, to card 3.
                var columns = routeListView.GetRouteColumnCount();
                var rows = routeListView.VisibleItems.Length;
                for (var i = 0; i < cardNodes.Count; i++)
                {
                    var workoutOffset = i / columns;
                    var column = i % columns;

                    // The first column has no left link. The last column has no right link, and
                    // neither does a card whose right neighbour is missing.
                    var leftNode = column > 0 ? cardNodes[i - 1] : null;
                    var rightNode = column < columns - 1 ? i + 1 < cardNodes.Count ? cardNodes[i + 1] : null : null;
                    // Cards in the top row link up to the search input, so moving up leaves the
                    // grid and returns to the filter header.
                    var upNode = workoutOffset > 0 ? cardNodes[i - columns] : searchInputNode;
                    // In any row but the last, an empty slot below jumps down to the last card.
                    // The last row has no down link.
                    var downNode = workoutOffset < rows - 1 ? i + columns < cardNodes.Count ? cardNodes[i + columns] : lastNode : null;

                    cardNodes[i]
                        .Left(leftNode)
                        .Right(rightNode)
                        .Up(upNode)
                        .Down(downNode);
                }
            }
            else
            {
                // When an error is shown, its retry button becomes the only content node and links
                // back up to the search input.
                belowSearchNode = navigation.Add(routeListView.ErrorView.GetButton().ButtonComponent);
                belowSearchNode.Up(searchInputNode);
            }

            // Down from the search input goes to the first card or to the error button; with no
            // cards the first card is null.
            searchInputNode.Up(contentCloseButtonNode).Down(belowSearchNode);
            contentCloseButtonNode.Right(searchInputNode).Down(searchInputNode);

            // Focus starts on the search input. The topology update comes after all links are set.
            navigation.Default = searchInputNode;
            navigation.UpdateTopology();
        }
    }
}
