using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using TMPro;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Navigation
{
    /// <summary>
    /// Builds the usual parts of a navigation graph: the rows of a list, the buttons of a dialog,
    /// the dialogs of a dialogs view and the stars of a rating view.
    /// </summary>
    public static class NavigationNodesFactory
    {
        /// <summary>
        /// One node per visible row of the list, top to bottom, with the first and the last row
        /// (both null for an empty list).
        /// </summary>
        public static (List<Node> nodes, Node first, Node last) GetListNodes(this UINavigation navigation, UIListView listView)
        {
            var nodes = listView.VisibleItems
                .Where(item => item.SelectableComponent != null)
                .Select(item => navigation.Add(item.SelectableComponent))
                .ToList();
            return (nodes, nodes.FirstOrDefault(), nodes.LastOrDefault());
        }

        /// <summary>
        /// Links the rows of a vertical list to each other, the first row up to rightRight and the
        /// last down to columns; every row goes left to nodes2D and right to nodes3D. A null
        /// neighbour leaves that side unlinked.
        /// </summary>
        public static void CreateListNavigation(List<Node> nodes, Node nodes2D = null, Node nodes3D = null, Node columns = null, Node rightRight = null)
        {
            if (nodes == null)
            {
                return;
            }
            for (var i = 0; i < nodes.Count; i++)
            {
                nodes[i]
                    .Up(i > 0 ? nodes[i - 1] : rightRight)
                    .Down(i < nodes.Count - 1 ? nodes[i + 1] : columns)
                    .Left(nodes2D)
                    .Right(nodes3D);
            }
        }

        /// <summary>
        /// Adds the active buttons of a dialog, linked left and right in the order they stand, and
        /// returns the node to select first: the dialog's main button when it has one, else the
        /// leftmost button (null for a dialog without buttons).
        /// </summary>
        public static Node CreateDialogNavigation(UINavigation navigation, UIRect dialog)
        {
            var buttons = dialog.GetComponentsInChildren<Button>()
                .Where(button => button.IsActive())
                .OrderBy(button => button.GetComponent<UIRect>()?.Left ?? 0f)
                .ToList();
            var nodes = buttons.Select(button => navigation.Add(button)).ToList();
            LinkRow(nodes, null, null, null, null);

            var mainButton = (dialog as BaseDialog)?.MainButton;
            var index = mainButton != null ? buttons.IndexOf(mainButton.ButtonComponent) : -1;
            return index >= 0 ? nodes[index] : nodes.FirstOrDefault();
        }

        /// <summary>
        /// Links the first and the last dialog's buttons of a dialogs view to each other (one
        /// dialog gives the same node twice), both down to down and up to up, and makes the first
        /// the default. While the view shows its close button, that closes the row on the right.
        /// </summary>
        public static void CreateDialogsNavigation(this UINavigation navigation, DialogsView dialogsView, Node dialogLeftNode, Node dialogRightNode, Node down = null, Node up = null)
        {
            Node closeNode = null;
            if (dialogsView.CloseButton != null && dialogsView.CloseButton.ActiveInHierarchy && !dialogsView.CloseButton.Hidden)
            {
                closeNode = navigation.Add(dialogsView.CloseButton.ButtonComponent);
            }
            var row = new List<Node> { dialogLeftNode };
            if (dialogRightNode != null && dialogRightNode != dialogLeftNode)
            {
                row.Add(dialogRightNode);
            }
            if (closeNode != null)
            {
                row.Add(closeNode);
            }
            LinkRow(row, null, null, down, up);
            navigation.Default = dialogLeftNode;
        }

        /// <summary>
        /// The rating view's buttons, left to right, and its feedback field (null without one).
        /// </summary>
        public static (List<Node> ratingButtons, Node feedback) GetRatingViewNodes(UINavigation navigation, UIRect ratingView)
        {
            var buttons = ratingView.GetComponentsInChildren<Button>()
                .OrderBy(button => button.GetComponent<UIRect>()?.Left ?? 0f)
                .Select(button => navigation.Add(button))
                .ToList();
            var input = ratingView.GetComponentInChildren<TMP_InputField>();
            return (buttons, input != null ? navigation.Add(input) : null);
        }

        /// <summary>
        /// Links the rating buttons in a row: the first left to left, the last right to right, all
        /// down to down and up to up.
        /// </summary>
        public static void CreateRatingViewNavigation(List<Node> ratingButtons, Node left, Node right, Node down, Node up)
        {
            LinkRow(ratingButtons, left, right, down, up);
        }

        private static void LinkRow(List<Node> nodes, Node left, Node right, Node down, Node up)
        {
            for (var i = 0; i < nodes.Count; i++)
            {
                nodes[i]
                    .Left(i > 0 ? nodes[i - 1] : left)
                    .Right(i < nodes.Count - 1 ? nodes[i + 1] : right)
                    .Down(down)
                    .Up(up);
            }
        }
    }
}
