using System;
using System.Collections.Generic;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Navigation
{
    /// <summary>
    /// Keyboard and remote navigation of a screen: a graph of <see cref="Node"/>s, one a control,
    /// linked by their Up/Down/Left/Right. A screen rebuilds it with Clear, Add and the links, sets
    /// Default and calls UpdateTopology, which selects Default in the event system unless a usable
    /// node is selected already. While enabled and a node of this graph is selected, an arrow key
    /// moves the selection to the linked node of that side (passing over nodes whose control is
    /// inactive or hidden, in the same direction) and Submit sends the submit event to the selected
    /// control (a button clicks); with nothing usable selected, either key selects Default.
    /// </summary>
    public class UINavigation : MonoBehaviourWithLog
    {
        // The frame whose keys a navigation has handled: keys act once a frame, on one navigation,
        // as on the engine's one input module.
        private static int handledFrame = -1;

        private readonly List<Node> nodes = new List<Node>();

        /// <summary>
        /// The node selected when the graph is built and nothing of it is selected.
        /// </summary>
        public Node Default { get; set; }

        /// <summary>
        /// Called after this navigation changes the selection.
        /// </summary>
        public Action FocusChanged { get; set; }

        /// <summary>
        /// The selected node: the first node, in the order kept, of the event system's selected
        /// control; null when that is no node of this graph.
        /// </summary>
        public Node Selected => Find(SelectedObject());

        // Settings of the focus frame and of scrolling a focused control into view; kept, nothing
        // is drawn.
        public float PositionZ { get; set; }

        public bool AnimateTransition { get; set; } = true;

        public bool UseScrollViewHack { get; set; } = true;

        public Vector2 ListLeftUpOverScroll { get; set; }

        public Vector2 ListRightDownOverScroll { get; set; }

        public float WorkoutScrollVerticalOffset { get; set; }

        /// <summary>
        /// Adds a node for a control. highlight, highlightOnTop and highlightRect say how a focus
        /// frame would surround it; no frame is drawn.
        /// </summary>
        public Node Add(Selectable selectable, string highlight = null, bool highlightOnTop = false, UIRect highlightRect = null)
        {
            Node node = new Node(this, selectable);
            nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Removes every node and the default; the selection stays.
        /// </summary>
        public void Clear()
        {
            nodes.Clear();
            Default = null;
        }

        /// <summary>
        /// Clears the event system's selection.
        /// </summary>
        public void Deselect()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null && eventSystem.currentSelectedGameObject != null)
            {
                eventSystem.SetSelectedGameObject(null);
                FocusChanged?.Invoke();
            }
        }

        /// <summary>
        /// Takes the graph as built: selects Default unless a usable node is selected already.
        /// </summary>
        public void UpdateTopology()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            Node selected = Selected;
            if ((selected == null || !selected.Usable) && Default != null && Default.Usable)
            {
                Select(Default);
            }
        }

        internal void PushToEnd(Node node)
        {
            if (nodes.Remove(node))
            {
                nodes.Add(node);
            }
        }

        private void Update()
        {
            if (handledFrame == Time.frameCount || EventSystem.current == null)
            {
                return;
            }
            Func<Node, Node> step = PressedStep();
            bool submit = Input.GetButtonDown("Submit");
            if (step == null && !submit)
            {
                return;
            }
            Node selected = Selected;
            if (selected == null || !selected.Usable)
            {
                GameObject other = SelectedObject();
                if ((other == null || !other.activeInHierarchy) && Default != null && Default.Usable)
                {
                    handledFrame = Time.frameCount;
                    Select(Default);
                }
                return;
            }
            handledFrame = Time.frameCount;
            if (step != null)
            {
                Node next = Next(selected, step);
                if (next != null)
                {
                    Select(next);
                }
            }
            else
            {
                ExecuteEvents.Execute(selected.Selectable.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            }
        }

        private static Func<Node, Node> PressedStep()
        {
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                return n => n.UpNode;
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                return n => n.DownNode;
            }
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                return n => n.LeftNode;
            }
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                return n => n.RightNode;
            }
            return null;
        }

        // The linked node on the step's side, passing over unusable ones; null if none is usable.
        private static Node Next(Node from, Func<Node, Node> step)
        {
            HashSet<Node> passed = new HashSet<Node>();
            Node next = step(from);
            while (next != null && !next.Usable)
            {
                if (!passed.Add(next))
                {
                    return null;
                }
                next = step(next);
            }
            return next;
        }

        private void Select(Node node)
        {
            EventSystem.current?.SetSelectedGameObject(node.Selectable.gameObject);
            FocusChanged?.Invoke();
        }

        private Node Find(GameObject selected)
        {
            if (selected == null)
            {
                return null;
            }
            foreach (Node node in nodes)
            {
                if (node.Selectable != null && node.Selectable.gameObject == selected)
                {
                    return node;
                }
            }
            return null;
        }

        private static GameObject SelectedObject()
        {
            return EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        }
    }
}
