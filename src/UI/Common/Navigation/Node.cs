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
        // The highlight option that frames the parent view of the control instead of the control.
        private const string HighlightParent = "HighlightParent";

        private readonly UINavigation navigation;

        private readonly string highlight;

        private readonly UIRect highlightRect;

        internal Node(UINavigation navigation, Selectable selectable, string highlight, bool highlightOnTop, UIRect highlightRect)
        {
            this.navigation = navigation;
            this.highlight = highlight;
            this.highlightRect = highlightRect;
            Selectable = selectable;
            HighlightOnTop = highlightOnTop;
        }

        public Selectable Selectable { get; }

        /// <summary>
        /// The view the control belongs to, or null when it is on no view.
        /// </summary>
        public UIRect Rect => Selectable != null ? Selectable.GetComponentInParent<UIRect>(true) : null;

        /// <summary>
        /// The view a focus frame would surround: the given one, else the control's view, or its
        /// parent view with the "HighlightParent" option. Kept for drawing; nothing is drawn.
        /// </summary>
        public UIRect HighlightRect
        {
            get
            {
                if (highlightRect != null)
                {
                    return highlightRect;
                }
                UIRect rect = Rect;
                return highlight == HighlightParent && rect != null && rect.ParentRect != null ? rect.ParentRect : rect;
            }
        }

        /// <summary>
        /// Whether a focus frame would be drawn above the control's siblings; kept, nothing is drawn.
        /// </summary>
        public bool HighlightOnTop { get; }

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
