// Stand-in for the Unity engine's ScrollRect: a scroll view over a content rectangle; setting its normalized position raises onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        // Top left, where a scroll view starts.
        private Vector2 position = new Vector2(0f, 1f);

        public RectTransform content { get; set; }

        public bool horizontal { get; set; } = true;

        public bool vertical { get; set; } = true;

        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public Vector2 normalizedPosition
        {
            get => position;
            set
            {
                if (position == value)
                {
                    return;
                }
                position = value;
                onValueChanged.Invoke(position);
            }
        }
    }
}
