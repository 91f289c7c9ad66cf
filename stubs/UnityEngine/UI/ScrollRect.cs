// Stand-in for the Unity engine's ScrollRect: a scroll view over a content rectangle; setting its normalized position raises onValueChanged,
// and the mouse wheel moves the content within its parent, the viewport.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IScrollHandler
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

        // The wheel moves the content by its delta in pixels, turned toward the person bringing later rows into view (a view that
        // scrolls only sideways takes the turn as a sideways one), no further than the content reaches; the content's new place is
        // the normalized position.
        public void OnScroll(PointerEventData eventData)
        {
            if (!(vertical || horizontal) || content == null || !(content.parent is RectTransform viewport))
            {
                return;
            }
            Rect view = viewport.rect;
            Rect area = content.rect;
            Vector3 at = content.localPosition;
            float range = vertical ? area.height - view.height : area.width - view.width;
            if (range <= 0f)
            {
                return;
            }
            // How far the content's top lies above the viewport's, or its left edge left of the viewport's.
            float offset = vertical ? at.y + area.y + area.height - (view.y + view.height) : view.x - (at.x + area.x);
            float moved = Mathf.Clamp(offset - eventData.scrollDelta.y, 0f, range);
            if (vertical)
            {
                content.localPosition = at + new Vector3(0f, moved - offset, 0f);
                normalizedPosition = new Vector2(position.x, 1f - moved / range);
            }
            else
            {
                content.localPosition = at - new Vector3(moved - offset, 0f, 0f);
                normalizedPosition = new Vector2(moved / range, position.y);
            }
        }
    }
}
