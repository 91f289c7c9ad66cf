/*
 * Adapts the color slider for focus-based navigation with two invisible Selectable views, one
 * covering the whole slider and one following the handle. SetupNavigation registers both and
 * returns the slider node for linking. In Update, Submit switches focus between the slider level
 * and the handle level, and while the handle level holds focus the horizontal or vertical axis
 * moves Value. Escape, or Submit again, returns focus to the slider level.
 */
using PeldaRia;
using PeldaRia.UI;
using Sydenor.UI.Common.Navigation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Common
{
    public class UIColorSliderAppleTv : UIColorSlider, IEscapeHandler
    {
        public Selectable SliderSelectable { get; private set; }
        public Selectable HandleSelectable { get; private set; }
        private Node handleNode;
        private Node sliderNode;
        private UIView dummySliderView;
        private UIView dummyHandleView;
        
        /// <summary>
        /// While the handle level holds focus escape is blocked, and OnEscape handles it by moving
        /// focus back to the slider.
        /// </summary>
        public bool BlockEscape => IsHandleSelected;
        private bool IsSliderSelected => EventSystem.current.currentSelectedGameObject == SliderSelectable.gameObject;
        private bool IsHandleSelected => EventSystem.current.currentSelectedGameObject == HandleSelectable.gameObject;

        protected override void Initialize()
        {
            base.Initialize();
            dummySliderView = UIRect.Create<UIView>(transform);
            dummySliderView.name = "dummySliderView";
            SliderSelectable = dummySliderView.AddComponent<Selectable>();
            dummyHandleView = UIRect.Create<UIView>(transform);
            dummyHandleView.name = "dummyHandleView";
            HandleSelectable = dummyHandleView.AddComponent<Selectable>();
            OnValueChanged.AddListener(AdjustDummyViewPosition);
        }

        public Node SetupNavigation(UINavigation navigation)
        {
            handleNode = navigation.Add(HandleSelectable);
            sliderNode = navigation.Add(SliderSelectable);
            // All four directions of the handle node are given null, and only the slider node is
            // returned, so only it is meant to be wired to neighbours.
            handleNode.Left(null).Right(null).Down(null).Up(null);
            return sliderNode;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The slider's focus area is the whole control extended by one handle size along the
            // slide axis and centered. It covers the handle overhanging both ends: 300 wide with a
            // 30 handle gives 330, reaching 15 past each end.
            dummySliderView.Size = Size;
            if (Horizontal)
            {
                dummySliderView.Width += HandleSize;
            }
            else
            {
                dummySliderView.Height += HandleSize;
            }
            dummySliderView.Center = Size/2;
            var handleSize = HandleSize;
            dummyHandleView.Size = new Vector2(handleSize, handleSize);
            dummyHandleView.SetCornerRadius(handleSize / 2);
            dummySliderView.SetCornerRadius(handleSize / 2);
            AdjustDummyViewPosition(Value);
        }

        private void AdjustDummyViewPosition(float sliderValue)
        {
            if (Horizontal)
            {
                // This follows the slide area mapping: length 280, dot 20 and Value 0.5 give a
                // center of 280 × 0.5 + 10 = 150.
                dummyHandleView.CenterX = HandleSlideAreaLength * sliderValue + handleColorDot.Width / 2;
                dummyHandleView.CenterY = Height / 2;
            }
            else
            {
                dummyHandleView.CenterX = Width / 2;
                dummyHandleView.CenterY = HandleSlideAreaLength * sliderValue + handleColorDot.Height / 2;
            }
        }

        protected override void Update()
        {
            base.Update();
            if (IsSliderSelected)
            {
                if (Input.GetButtonDown("Submit"))
                {
                    HandleSelectable.Select();
                }
            }
            else if (IsHandleSelected)
            {
                if (Input.GetButtonDown("Submit"))
                {
                    SliderSelectable.Select();
                    // Returning here keeps the same frame's axis input from also moving the value.
                    return;
                }

                // The sign inverts the axis on vertical sliders.
                var sign = Horizontal ? 1 : -1;
                var rayKey = Horizontal ? "Horizontal" : "Vertical";
                // At full axis deflection the value moves 0.25 per second, so crossing the whole
                // range takes four seconds, about 0.004 per frame at 60 frames per second.
                var newValue = Input.GetAxis(rayKey) * Time.deltaTime * 0.25f;
                Value = Mathf.Clamp01(Value + sign * newValue);
            }
        }

        void IEscapeHandler.OnEscape()
        {
            if (IsHandleSelected)
            {
                SliderSelectable.Select();
            }
        }
    }
}
