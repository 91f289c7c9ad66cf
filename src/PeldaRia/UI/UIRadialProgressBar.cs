/*
 * Initialize builds two child images, background first, then fill. LayoutChildren sizes both to
 * the whole view at its origin. Value reads and writes the fill image's fill amount, clamping on
 * write. SetGraphics swaps both sprites and colours. The background stays hidden from creation
 * until SetGraphics is given a background sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A ring filled clockwise from the top by Value (0..1): a background image and over it a fill
    /// image whose Radial360 fill amount is the value, both filling the view.
    /// </summary>
    public class UIRadialProgressBar : UIView
    {
        private UIImage backgroundImage;

        private UIImage fillImage;

        public float Value
        {
            get => fillImage.FillAmount;
            // Out-of-range values are clamped, so 1.4 stores 1 and -0.2 stores 0.
            set => fillImage.FillAmount = Mathf.Clamp01(value);
        }

        public void SetGraphics(Sprite fill, Sprite background, Color fillColor, Color backgroundColor)
        {
            fillImage.Sprite = fill;
            fillImage.Color = fillColor;
            backgroundImage.Sprite = background;
            backgroundImage.Color = backgroundColor;
            // A null background sprite hides the background image instead of drawing it.
            backgroundImage.Active = background != null;
        }

        protected override void Initialize()
        {
            base.Initialize();
            backgroundImage = Create<UIImage>(transform, "background");
            // Neither image takes raycasts, so clicks reach whatever lies under the bar.
            backgroundImage.RaycastTarget = false;
            backgroundImage.Active = false;
            // The fill is created after the background, so as the later sibling it draws on top.
            fillImage = Create<UIImage>(transform, "fill");
            fillImage.RaycastTarget = false;
            fillImage.ImageType = Image.Type.Filled;
            fillImage.FillMethod = Image.FillMethod.Radial360;
            fillImage.FillOrigin = (int)Image.Origin360.Top;
            fillImage.FillClockwise = true;
            fillImage.FillAmount = 0f;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            backgroundImage.Size = Size;
            backgroundImage.Position = Vector2.zero;
            fillImage.Size = Size;
            fillImage.Position = Vector2.zero;
        }
    }
}
