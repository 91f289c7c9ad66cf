using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A slider: a Slider component on the view's own object holds Value (0..1) and raises
    /// OnValueChanged. Along its Direction the view is Length long; across it, HandleSize thick.
    /// Background is the track (BackgroundThickness thick, half the handle size unless set), Fill
    /// covers the track from the start to the value, and Handle (a HandleSize square) is centred at
    /// the value's point of HandleSlideArea, which runs half a handle inside both ends.
    /// </summary>
    public class UISlider : UIView
    {
        private float backgroundThickness;

        private Vector2 laidOutSize;

        public Slider SliderComponent { get; private set; }

        public new UIView Background { get; private set; }

        public UIView Fill { get; private set; }

        public UIView HandleSlideArea { get; private set; }

        public UIView Handle { get; private set; }

        public Slider.SliderEvent OnValueChanged => SliderComponent.onValueChanged;

        public float Value
        {
            get => SliderComponent.value;
            set => SliderComponent.value = value;
        }

        public Slider.Direction Direction
        {
            get => SliderComponent.direction;
            set
            {
                SliderComponent.direction = value;
                NeedsLayoutChildren = true;
            }
        }

        public bool Horizontal => Direction == Slider.Direction.LeftToRight || Direction == Slider.Direction.RightToLeft;

        /// <summary>
        /// The size along the direction.
        /// </summary>
        public float Length
        {
            get => Horizontal ? Width : Height;
            set
            {
                if (Horizontal)
                {
                    Width = value;
                }
                else
                {
                    Height = value;
                }
            }
        }

        /// <summary>
        /// The size across the direction, which is the handle's size.
        /// </summary>
        public float HandleSize
        {
            get => Horizontal ? Height : Width;
            set
            {
                if (Horizontal)
                {
                    Height = value;
                }
                else
                {
                    Width = value;
                }
            }
        }

        public float BackgroundThickness
        {
            get => backgroundThickness > 0f ? backgroundThickness : HandleSize / 2f;
            set
            {
                backgroundThickness = value;
                NeedsLayoutChildren = true;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            SliderComponent = gameObject.AddComponent<Slider>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            Background = Create<UIView>(transform, "background");
            Fill = Create<UIView>(transform, "fill");
            Fill.RaycastTarget = false;
            HandleSlideArea = Create<UIView>(transform, "handleSlideArea");
            Handle = Create<UIView>(HandleSlideArea.transform, "handle");
            OnValueChanged.AddListener(_ => PlaceHandleAndFill());
        }

        /// <summary>
        /// Runs when the view's size has changed, before its children are laid out again.
        /// </summary>
        protected virtual void OnRectTransformDimensionsChange()
        {
        }

        protected override void LayoutChildren()
        {
            if (laidOutSize != Size)
            {
                laidOutSize = Size;
                OnRectTransformDimensionsChange();
            }
            base.LayoutChildren();
            float length = Length;
            float handle = HandleSize;
            float thickness = BackgroundThickness;
            Background.Size = Horizontal ? new Vector2(length, thickness) : new Vector2(thickness, length);
            Background.Center = Size / 2f;
            HandleSlideArea.Size = Horizontal ? new Vector2(Mathf.Max(0f, length - handle), handle) : new Vector2(handle, Mathf.Max(0f, length - handle));
            HandleSlideArea.Center = Size / 2f;
            Handle.Size = new Vector2(handle, handle);
            PlaceHandleAndFill();
        }

        // The handle's centre and the fill's far end sit at the value's point, measured from the
        // direction's start.
        private void PlaceHandleAndFill()
        {
            bool reverse = Direction == Slider.Direction.RightToLeft || Direction == Slider.Direction.BottomToTop;
            float t = reverse ? 1f - Value : Value;
            if (Horizontal)
            {
                float area = HandleSlideArea.Width;
                Handle.Center = new Vector2(t * area, HandleSlideArea.Height / 2f);
                float fill = Handle.CenterX + HandleSlideArea.Left - Background.Left;
                Fill.Size = new Vector2(reverse ? Background.Width - fill : fill, Background.Height);
                Fill.Position = new Vector2(reverse ? Background.Left + fill : Background.Left, Background.Top);
            }
            else
            {
                float area = HandleSlideArea.Height;
                Handle.Center = new Vector2(HandleSlideArea.Width / 2f, t * area);
                float fill = Handle.CenterY + HandleSlideArea.Top - Background.Top;
                Fill.Size = new Vector2(Background.Width, reverse ? Background.Height - fill : fill);
                Fill.Position = new Vector2(Background.Left, reverse ? Background.Top + fill : Background.Top);
            }
        }
    }
}
