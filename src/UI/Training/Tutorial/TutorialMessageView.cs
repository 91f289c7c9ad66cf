/*
 * Draws a rounded, dark tutorial message box. Its width is capped per platform and its height
 * follows the wrapped text. Call Set and then TrimSize so the box fits the current text;
 * LayoutChildren then centers the label.
 */
using UnityEngine;
using UnityEngine.UI;
using PeldaRia.UI;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Training.Tutorial
{
    public abstract class TutorialMessageViewBase : UIView
    {
        private const int Inset = 18;

        private UILabel label;

        protected abstract float GetMaxWidth();

        protected override void Initialize()
        {
            base.Initialize();

            SetCornerRadius(16);
            BackgroundColor = Colors.Black80;

            label = LabelFactory.Create(transform, 25, Fonts.WorkSansBold);
            label.EnableWordWrapping = true;
            label.Color = Colors.White;
            label.Alignment = TextAnchor.MiddleCenter;
            label.HorizontalOverflow = HorizontalWrapMode.Wrap;
        }

        public void Set(string text)
        {
            label.Text = text;
        }

        public void TrimSize(float widthAvailable)
        {
            // The width is the smaller of the space offered and the platform cap. The label gets
            // that width minus 18 on each side, and the height is the label's height plus 18 above
            // and below. For example, 600 available on desktop gives a 600-wide box with a
            // 564-wide label.
            var maxWidth = Mathf.Min(widthAvailable, GetMaxWidth());
            label.TrimSize(maxWidth - 2 * Inset);
            Size = new Vector2(maxWidth, label.Height + 2 * Inset);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            label.Center = Size / 2;
        }
    }

    public class TutorialMessageViewDesktop : TutorialMessageViewBase
    {
        private const float MaxMessageWidth = 876;

        protected override float GetMaxWidth()
        {
            return MaxMessageWidth;
        }
    }

    public class TutorialMessageViewMobile : TutorialMessageViewBase
    {
        private const float MaxMessageWidth = 756;

        protected override float GetMaxWidth()
        {
            // The safe-area left offset is taken off both sides of the 756 cap.
            return MaxMessageWidth - 2 * UIUtils.GetSafeLeftOffset();
        }
    }
}
