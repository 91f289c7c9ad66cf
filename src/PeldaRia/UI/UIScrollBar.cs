using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// The bar beside a scroll view: a track (the view's own background) with a handle whose length
    /// and place along the track show how much of the content is seen and where. It lies along the
    /// longer of its two sides.
    /// </summary>
    public class UIScrollBar : UIView
    {
        private float handleStart;

        private float handleLength = 1f;

        public UIView Handle { get; private set; }

        /// <summary>
        /// Places the handle: start and length are parts (0..1) of the track.
        /// </summary>
        public void SetHandle(float start, float length)
        {
            handleStart = Mathf.Clamp01(start);
            handleLength = Mathf.Clamp01(length);
            LayoutChildren();
        }

        protected override void Initialize()
        {
            base.Initialize();
            Handle = Create<UIView>(transform, "handle");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            if (Height >= Width)
            {
                Handle.Size = new Vector2(Width, Height * handleLength);
                Handle.Position = new Vector2(0f, (Height - Handle.Height) * handleStart);
            }
            else
            {
                Handle.Size = new Vector2(Width * handleLength, Height);
                Handle.Position = new Vector2((Width - Handle.Width) * handleStart, 0f);
            }
        }
    }
}
