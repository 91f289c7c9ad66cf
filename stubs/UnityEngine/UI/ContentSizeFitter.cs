// Stand-in for the Unity engine's ContentSizeFitter: resizes its object, at the end of each frame, to the minimum or preferred size of its LayoutElement or text.
using TMPro;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained = 0,
            MinSize = 1,
            PreferredSize = 2
        }

        public FitMode horizontalFit { get; set; } = FitMode.Unconstrained;

        public FitMode verticalFit { get; set; } = FitMode.Unconstrained;

        private void LateUpdate()
        {
            RectTransform rt = transform as RectTransform;
            Vector2 parentSize = rt.parent is RectTransform p ? p.rect.size : Vector2.zero;
            Vector2 delta = rt.sizeDelta;
            if (horizontalFit != FitMode.Unconstrained)
            {
                delta.x = Size(horizontalFit, true) - parentSize.x * (rt.anchorMax.x - rt.anchorMin.x);
            }
            if (verticalFit != FitMode.Unconstrained)
            {
                delta.y = Size(verticalFit, false) - parentSize.y * (rt.anchorMax.y - rt.anchorMin.y);
            }
            rt.sizeDelta = delta;
        }

        // A LayoutElement's value, when set, comes before the text's (as its layout priority is higher).
        private float Size(FitMode fit, bool width)
        {
            LayoutElement element = GetComponent<LayoutElement>();
            float set = element == null ? -1f : fit == FitMode.MinSize ? (width ? element.minWidth : element.minHeight) : (width ? element.preferredWidth : element.preferredHeight);
            if (set >= 0f || fit == FitMode.MinSize)
            {
                return Mathf.Max(set, 0f);
            }
            TMP_Text tmp = GetComponent<TMP_Text>();
            if (tmp != null)
            {
                return width ? tmp.preferredWidth : tmp.preferredHeight;
            }
            Text text = GetComponent<Text>();
            return text == null ? 0f : width ? text.preferredWidth : text.preferredHeight;
        }
    }
}
