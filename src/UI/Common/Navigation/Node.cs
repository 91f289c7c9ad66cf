using PeldaRia.UI;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Navigation
{
    /// <summary>
    /// One focusable control of a <see cref="UINavigation"/> graph. Up/Down/Left/Right set the
    /// node that the arrow key of that side moves to (null: the key does nothing there) and
    /// return this node, so links chain. A node converts to true when it exists.
    /// </summary>
    public class Node
    {
        private readonly UINavigation navigation;

        internal Node(UINavigation navigation, Selectable selectable)
        {
            this.navigation = navigation;
            Selectable = selectable;
        }

        public Selectable Selectable { get; }

        /// <summary>
        /// The view the control belongs to, or null when it is on no view.
        /// </summary>
        public UIRect Rect => Selectable != null ? Selectable.GetComponentInParent<UIRect>(true) : null;

        /// <summary>
        /// The control exists, is active in the hierarchy and enabled (not hidden).
        /// </summary>
        public bool Usable => Selectable != null && Selectable.IsActive();

        internal Node UpNode { get; private set; }

        internal Node DownNode { get; private set; }

        internal Node LeftNode { get; private set; }

        internal Node RightNode { get; private set; }

        public static implicit operator bool(Node node)
        {
            return node != null;
        }

        public Node Up(Node node)
        {
            UpNode = node;
            return this;
        }

        public Node Down(Node node)
        {
            DownNode = node;
            return this;
        }

        public Node Left(Node node)
        {
            LeftNode = node;
            return this;
        }

        public Node Right(Node node)
        {
            RightNode = node;
            return this;
        }

        /// <summary>
        /// Moves this node to the end of the node order its navigation keeps: where several nodes
        /// stand for one control, the first in that order is the selected one.
        /// </summary>
        public void PushToEnd()
        {
            navigation.PushToEnd(this);
        }

        /// <summary>
        /// The entry nodes of an area on its four sides, for linking it to the areas around it.
        /// </summary>
        public class NavBox
        {
            public NavBox(Node top, Node right, Node bottom, Node left)
            {
                Top = top;
                Right = right;
                Bottom = bottom;
                Left = left;
            }

            public Node Top { get; }

            public Node Right { get; }

            public Node Bottom { get; }

            public Node Left { get; }
        }
    }
}
