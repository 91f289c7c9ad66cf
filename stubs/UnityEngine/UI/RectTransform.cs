// Stand-in for the Unity engine's RectTransform: a transform with a rectangle placed by anchors, pivot and size in its parent's rectangle.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        private Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);

        private Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);

        private Vector2 pivotValue = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin
        {
            get => anchorMinValue;
            set => SetKeepingPosition(value, anchorMaxValue, pivotValue);
        }

        public Vector2 anchorMax
        {
            get => anchorMaxValue;
            set => SetKeepingPosition(anchorMinValue, value, pivotValue);
        }

        public Vector2 pivot
        {
            get => pivotValue;
            set => SetKeepingPosition(anchorMinValue, anchorMaxValue, value);
        }

        public Vector2 sizeDelta { get; set; }

        // The pivot's place relative to the anchors' reference point (the anchors' rectangle taken at the pivot).
        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference();
            set
            {
                Vector2 at = AnchorReference() + value;
                localPosition = new Vector3(at.x, at.y, localPosition.z);
            }
        }

        // The rectangle in the object's own space: its size is the anchors' part of the parent's rectangle plus sizeDelta.
        public Rect rect
        {
            get
            {
                Vector2 parentSize = ParentRect().size;
                Vector2 size = new Vector2(parentSize.x * (anchorMaxValue.x - anchorMinValue.x), parentSize.y * (anchorMaxValue.y - anchorMinValue.y)) + sizeDelta;
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }

        private Rect ParentRect()
        {
            return parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);
        }

        private Vector2 AnchorReference()
        {
            Rect p = ParentRect();
            float x = anchorMinValue.x + (anchorMaxValue.x - anchorMinValue.x) * pivotValue.x;
            float y = anchorMinValue.y + (anchorMaxValue.y - anchorMinValue.y) * pivotValue.y;
            return new Vector2(p.x + p.width * x, p.y + p.height * y);
        }

        // As in Unity, anchors or pivot set from code keep anchoredPosition and sizeDelta.
        private void SetKeepingPosition(Vector2 min, Vector2 max, Vector2 newPivot)
        {
            Vector2 kept = anchoredPosition;
            anchorMinValue = min;
            anchorMaxValue = max;
            pivotValue = newPivot;
            anchoredPosition = kept;
        }
    }
}
