using Sydenor.UI.Common.AltitudeChart;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
    /// <summary>
    /// The main rider's pin on the training's altitude chart: a pin with a bar down to the bottom
    /// of the chart, and a button over it, so that the pin can be selected (keyboard navigation)
    /// and moved (see <see cref="MainRiderPinController"/>).
    /// </summary>
    public class MainRiderPinTrainingView : RiderPinViewBase
    {
        private UIImage positionBar;

        public UIButton Button { get; private set; }

        public Color PinColor
        {
            get => Color;
            set
            {
                Color = value;
                positionBar.Color = value;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            SetIcon(IconType.Default);
            SetIconContent(Colors.White);

            positionBar = UIRect.Create<UIImage>(transform, "positionBar");
            positionBar.Width = 2f;
            positionBar.SetAsFirstSibling();

            Button = UIRect.Create<UIButton>(transform, "pinButton");
            Button.Size = Size;

            AddComponent<MainRiderPinController>();
        }

        /// <summary>
        /// The bar runs from the pin's bottom down by the given height (the chart's height).
        /// </summary>
        public void SetRiderPositionBarHeight(float height)
        {
            positionBar.Height = height;
            positionBar.Position = new Vector2((Width - positionBar.Width) / 2f, Height);
        }
    }
}
