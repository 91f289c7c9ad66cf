/*
 * Builds the keyboard and controller navigation graph for the desktop route picker and rebuilds it
 * from scratch whenever the visible cards or the error state change. The graph runs from the close
 * button to the search field, and from there either to a grid of route cards or to the error
 * view's button. The search field is the default focus. ResetNavigation also clears the current
 * selection before rebuilding; the controller calls it when a search or a load ends.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Workout.SelectRoute.Routes;

namespace Sydenor.UI.ChangeRoute
{
    /// <summary>
    /// Desktop route picker: keyboard and controller navigation over the close button, the search
    /// field and the visible route cards (row by row), rebuilt when they change.
    /// </summary>
    public class ChangeRouteScreenDesktop : ChangeRouteScreenBase
    {
        private UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();

            // Scrolling the cards and showing or hiding the error view both change what can take
            // focus, so each one triggers a full rebuild.
            routeListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            routeListView.ErrorDisplayedChanged = UpdateNavigation;

            // Added after the listeners are hooked up; a callback that fires before this line hits
            // the null check in UpdateNavigation and does nothing.
            navigation = AddComponent<UINavigation>();
        }

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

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

            // Clearing first keeps nodes for cards that are no longer visible out of the new
            // graph.
            navigation.Clear();

            var closeButtonNode = navigation.Add(routeListView.FilterHeader.CloseButton.ButtonComponent);
            var searchInputNode = navigation.Add(routeListView.FilterHeader.SearchInput.InputFieldComponent);

            Node belowSearchNode;
            if (routeListView.ErrorView == null)
            {
                var cardNodes = new List<Node>();
                foreach (RouteViewsListViewItem routeViewsItem in routeListView.VisibleItems)
                {
                    for (var i = 0; i < routeViewsItem.Count; i++)
                    {
                        var cardView = routeViewsItem.Get(i);
                        // Hidden and placeholder cards get no node, so indexes in cardNodes count
                        // only focusable cards and the grid below is built over those.
                        if (cardView.Hidden || cardView.IsPlaceholder)
                        {
                            continue;
                        }

                        cardNodes.Add(navigation.Add(cardView.ButtonComponent));
                    }
                }

                // Stays null when no card can take focus, so moving Down from the search field
                // then goes nowhere.
                belowSearchNode = cardNodes.FirstOrDefault();
                var columns = routeListView.GetRouteColumnCount();
                for (var i = 0; i < cardNodes.Count; i++)
                {
                    // Cards fill rows from left to right. With 3 columns and 7 cards, card 4 is in
                    // column 1: Left goes to card 3, Right to card 5, Up to card 1, and Down to
                    // nothing because 4 + 3 is not below 7. Cards 0 to 2 go Up to the search
                    // field.
                    var column = i % columns;
                    cardNodes[i]
                        .Left(column > 0 ? cardNodes[i - 1] : null)
                        .Right(column < columns - 1 && i + 1 < cardNodes.Count ? cardNodes[i + 1] : null)
                        .Up(i >= columns ? cardNodes[i - columns] : searchInputNode)
                        .Down(i + columns < cardNodes.Count ? cardNodes[i + columns] : null);
                }
            }
            else
            {
                // When an error is shown the cards are skipped and the error view's button is the
                // only target below the search field.
                belowSearchNode = navigation.Add(routeListView.ErrorView.GetButton().ButtonComponent);
                belowSearchNode.Up(searchInputNode);
            }

            // The search and close links are set last so they point at whichever node was chosen
            // above.
            searchInputNode.Up(closeButtonNode).Down(belowSearchNode);
            closeButtonNode.Right(searchInputNode).Down(searchInputNode);

            navigation.Default = searchInputNode;
            // Applied only after every link has been set.
            navigation.UpdateTopology();
        }
    }
}
