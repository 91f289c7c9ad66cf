using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// A bar filled from the left by Value (0..1): FillView is as high as the bar and Value times
    /// its width wide; the bar's own background shows behind it.
    /// </summary>
    public class UIProgressBar : UIView
    {
        private float value;

        public UIView FillView { get; private set; }

        public float Value
        {
            get => value;
            set
            {
                this.value = Mathf.Clamp01(value);
                NeedsLayoutChildren = true;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            Background();
            FillView = Create<UIView>(transform, "fill");
            FillView.RaycastTarget = false;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            FillView.Size = new Vector2(Width * value, Height);
            FillView.Position = Vector2.zero;
        }
    }
}
