using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Factories
{
    /// <summary>
    /// Makes scroll views with thin, rounded, faint white scroll bars on no background.
    /// </summary>
    public static class ScrollViewFactory
    {
        private const float ScrollbarThickness = 4f;

        public static UIScrollView Create(Transform parent)
        {
            UIScrollView scrollView = UIRect.Create<UIScrollView>(parent);
            SetStyle(scrollView);
            return scrollView;
        }

        public static void SetStyle(UIScrollView scrollView)
        {
            scrollView.SetScrollbarThickness(ScrollbarThickness);
            SetStyle(scrollView.VerticalScrollBar, Colors.White25);
            SetStyle(scrollView.HorizontalScrollBar, Colors.White25);
        }

        /// <summary>
        /// Colours the handle of a scroll bar (if the bar is still there) and rounds it.
        /// </summary>
        internal static void SetStyle(UIScrollBar scrollBar, Color handleColor)
        {
            if (scrollBar == null)
            {
                return;
            }
            scrollBar.BackgroundColor = Colors.Clear;
            scrollBar.Handle.BackgroundColor = handleColor;
            scrollBar.Handle.SetCornerRadius(float.MaxValue);
        }
    }
}
