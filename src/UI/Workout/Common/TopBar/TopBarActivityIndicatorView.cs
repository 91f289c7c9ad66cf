using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.TopBar
{
    /// <summary>
    /// Thin line under the top bar that shows while something loads: a segment a quarter of the
    /// width runs from left to right and starts over, once a second. Hidden while no activity runs.
    /// </summary>
    public class TopBarActivityIndicatorView : UIView
    {
        private const float SweepSeconds = 1f;

        private UIView segment;
        private float elapsed;

        public bool IsActive { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            MaskChildren = true;
            segment = Create<UIView>(transform, nameof(segment));
            segment.BackgroundColor = Colors.Workouts.Jonquil;
            Hidden = true;
        }

        public void StartActivity()
        {
            IsActive = true;
            elapsed = 0;
            Hidden = false;
            NeedsLayoutChildren = true;
        }

        public void StopActivity()
        {
            IsActive = false;
            Hidden = true;
        }

        protected virtual void Update()
        {
            if (!IsActive)
            {
                return;
            }
            elapsed = (elapsed + Time.deltaTime) % SweepSeconds;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            segment.Size = new Vector2(Width / 4, Height);
            segment.Position = new Vector2(-segment.Width + elapsed / SweepSeconds * (Width + segment.Width), 0);
        }
    }
}
