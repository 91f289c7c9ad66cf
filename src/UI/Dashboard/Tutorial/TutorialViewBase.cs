/*
 * Full-screen tutorial layer holding an overlay, an info bubble for steps aimed at a view, and a
 * final panel for steps without one. Awake adds a TutorialViewController. Start wires Next to
 * advance, and wires Skip and the final panel's button to end the tutorial. The controller calls
 * FocusChanged with each step; it switches which panel is active, fills the bubble and requests
 * layout. LayoutChildren stretches the overlay and places the bubble above or below the focused
 * view. Subclasses draw the cutout and handle the Left and Right placements.
 */
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Tutorial
{
    public abstract class TutorialViewBase : UIView
    {
        /// <summary>
        /// Gap, in layout units, between the focused view and the bubble.
        /// </summary>
        protected const float InfoViewOffset = 38;

        protected TutorialOverlayView overlayView;
        protected TutorialStep currentStep;

        public TutorialInfoView InfoView { get; private set; }
        public TutorialFinalInfoView FinalView { get; private set; }
        public TutorialViewController Controller { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            // The controller finds this view with GetComponent, so both must share one GameObject.
            Controller = AddComponent<TutorialViewController>();

            this.GetAnalytics().GetElementDisplayEvent("TutorialView").SendAsync();
        }

        protected override void Start()
        {
            base.Start();

            // Both panels get the total step count.
            InfoView.Initialize(Controller.Steps);
            InfoView.NextButton.OnClick.AddListener(Controller.NextStep);
            InfoView.SkipButton.OnClick.AddListener(Controller.SkipTutorial);

            FinalView.Initialize(Controller.Steps);
            FinalView.NextButton.OnClick.AddListener(Controller.SkipTutorial);
        }
        
        public virtual void FocusChanged(TutorialStep tutorialStep)
        {
            if (tutorialStep == null) return;

            currentStep = tutorialStep;

            // A step with no view shows the final panel instead of the bubble.
            if (currentStep.View == null)
            {
                InfoView.Active = false;
                FinalView.Active = true;
            }
            else
            {
                InfoView.Active = true;
                FinalView.Active = false;
                // The controller increments CurrentStep before calling this method, so subtracting
                // 1 gives the step's zero-based index. For example, the first step arrives with
                // CurrentStep 1 and gets index 0.
                InfoView.Set(currentStep.Title, currentStep.Description, Controller.CurrentStep - 1);
            }

            NeedsLayoutChildren = true;
        }

        protected override void Initialize()
        {
            base.Initialize();

            overlayView = Create<TutorialOverlayView>(transform);
            InfoView = Create<TutorialInfoView>(transform);
            FinalView = Create<TutorialFinalInfoView>(transform);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            overlayView.Size = Size;
            overlayView.Center = Size / 2;

            if (currentStep == null) return;

            if (currentStep.View != null)
            {
                var infoViewLocation = GetInfoViewLocation(currentStep.View);
                // The y value is negated to turn the local position, where y grows upward, into
                // the top-down coordinates used by Top and Bottom.
                var focusViewPosition = new Vector2(currentStep.View.transform.localPosition.x,
                    -currentStep.View.transform.localPosition.y);
                // The horizontal centre of the focused view. The bubble is centred on it before
                // any clamping.
                var infoViewCenterX = focusViewPosition.x + currentStep.View.Width / 2;

                switch (infoViewLocation)
                {
                    case InfoViewLocation.Top:
                        {
                            var tutorialViewY = focusViewPosition.y;
                            // The bubble sits 38 units above the view. For example, a view top at
                            // y = 300 gives a bubble bottom of 262.
                            InfoView.Bottom = tutorialViewY - InfoViewOffset;
                            InfoView.CenterX = infoViewCenterX;
                            // If the bubble runs past the right edge, its right edge lines up with
                            // the view's right edge. If it then runs past the left edge, its left
                            // edge lines up with the view's left edge, so the left check wins when
                            // both apply.
                            if (InfoView.Right > Width) InfoView.Right = focusViewPosition.x + currentStep.View.Width;
                            if (InfoView.Left < 0) InfoView.Left = focusViewPosition.x;
                            InfoView.LayoutPointer(TutorialInfoView.PointerLocation.Bottom);
                            break;
                        }
                    case InfoViewLocation.Bottom:
                        {
                            var y = focusViewPosition.y + currentStep.View.Height;
                            InfoView.Top = y + InfoViewOffset;
                            InfoView.CenterX = infoViewCenterX;
                            if (InfoView.Right > Width) InfoView.Right = focusViewPosition.x + currentStep.View.Width;
                            if (InfoView.Left < 0) InfoView.Left = focusViewPosition.x;
                            InfoView.LayoutPointer(TutorialInfoView.PointerLocation.Top);
                            break;
                        }
                }
            }
            else
            {
                // The final step only centres the final panel.
                FinalView.Center = Size / 2;
            }
        }

        protected enum InfoViewLocation
        {
            Top,
            Bottom,
            /// <summary>
            /// This base layout ignores Left and Right. Subclasses place the bubble for those.
            /// </summary>
            Left,
            Right
        }

        protected abstract InfoViewLocation GetInfoViewLocation(UIView focusedView);
    }
}
