/*
 * Abstract clickable card made of a black bordered background and a surface-coloured foreground
 * child of the same size. On hover, the foreground is animated wider and offset so that the
 * background shows beneath it, and its border takes the subclass's foreground colour. Leaving or
 * clicking puts the foreground back. Subclasses supply the border thickness and both border
 * colours.
 */
using Sydenor.UI.Common;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Workout.Common
{
    public abstract class UICard : UIButton
    {
        private const float HoverOffset = 16f;
        private const float HoverAnimationDuration = 0.05f;

        public abstract float BorderThickness { get; }
        public abstract Color BackgroundBorderColor { get; }
        public abstract Color ForegroundBorderColor { get; }

        protected UIView foreground;

        protected Sydenor.UI.Common.MouseOverPointer mouseOverPointer;

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Workouts.Black;
            // The corner radius reuses the hover offset value.
            SetCornerRadius(HoverOffset);
            BorderColor = BackgroundBorderColor;
            BorderWidth = BorderThickness;

            foreground = Create<UIView>(transform, "foreground");
            foreground.BackgroundColor = Colors.Workouts.Surface;
            foreground.SetCornerRadius(HoverOffset);
            foreground.BorderWidth = BorderThickness;
            foreground.BorderColor = Colors.Clear;
            mouseOverPointer = this.AddComponent<Sydenor.UI.Common.MouseOverPointer> ();
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

            // Widens the foreground by HoverOffset pixels: a 200-wide card gets scale 216/200 =
            // 1.08. This needs a nonzero width.
            var scale = (Size.x + HoverOffset) / Size.x;
            foreground.SetScaleAnimated(new Vector3(scale, 1), HoverAnimationDuration);
            // The foreground is shifted by half the offset on x and by the full offset on y over
            // the 0.05-second animation.
            foreground.SetPositionAnimated(new Vector2(-HoverOffset / 2, -HoverOffset), HoverAnimationDuration);

            foreground.BorderColor = ForegroundBorderColor;
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);

            foreground.SetScaleAnimated(new Vector3(1,1,1), HoverAnimationDuration);
            foreground.SetPositionAnimated(Vector2.zero, HoverAnimationDuration);

            foreground.BorderColor = Colors.Clear;
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            // Resets scale, position and border immediately, without the animation used on pointer
            // exit.
            base.OnPointerExit(eventData);

            foreground.SetScale(1);
            foreground.Position = Vector2.zero;

            foreground.BorderColor = Colors.Clear;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Keeps the foreground covering the card exactly whenever the card is laid out.
            foreground.Size = Size;
            foreground.Position = new Vector2(0,0);
        }
    }
}
