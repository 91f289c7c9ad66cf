/*
 * Renders a color-picking slider whose background is a texture sampled from a multi-key gradient.
 * The handle carries a dot filled with the color under it. SetGradient and size changes only raise
 * a flag, and Update then rebuilds both the 256-entry gradient array and the background texture in
 * one pass. That array is read by both ColorValue and the dot refresh, each mapping the slider
 * Value onto an index from 0 to 255. Until the first rebuild the gradient is null, so the dot
 * stays uncolored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.Utils.Drawing;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common
{
    public class UIColorSlider : UISlider
    {
        /// <summary>
        /// Default key colors, red to green to blue, paired index by index with the positions on
        /// the next line.
        /// </summary>
        private Color[] gradientKeyColors = new[] {Color.red, Color.green, Color.blue};
        private float[] gradientKeyColorsPositions = new[] {0f, 0.5f, 1f};
        /// <summary>
        /// Sampled colors, GradientMaxColorCount of them, built by UpdateBackgroundTexture and
        /// stored reversed for RightToLeft and TopToBottom sliders.
        /// </summary>
        private Color[] gradient;
        public Action<Color> ColorChanged { get; set; }

        private const int GradientMaxColorCount = 256;
        protected UIView handleColorDot;
        /// <summary>
        /// Raised by SetGradient and dimension changes and cleared at the start of each rebuild, so
        /// several changes within one frame cause a single rebuild in Update.
        /// </summary>
        private bool needsUpdateBackgroundTexture;

        private bool Reverse => Direction == Slider.Direction.TopToBottom || Direction == Slider.Direction.RightToLeft;

        public float HandleSlideAreaLength =>
            !Horizontal ? HandleSlideArea.Height : HandleSlideArea.Width;

        public Color ColorValue
        {
            // Value is mapped onto a gradient index; for example Value 0.25 on a non-reversed
            // slider gives round(255 × 0.25) = round(63.75) = 64.
            get => gradient[(int) Mathf.Round((gradient.Length - 1) * (Reverse ? 1 - Value : Value))];
            set
            {
                // Picks the gradient entry nearest the requested color; when IndexOfClosest
                // returns -1 the Value is left as it was. Index 51 becomes Value 51 / 255 = 0.2,
                // or 0.8 on a reversed slider.
                var i = Sydenor.Utils.ColorUtils.IndexOfClosest(gradient, value);
                if (i > -1)
                {
                    Value = (float) i / (gradient.Length - 1);
                    if (Reverse)
                    {
                        Value = 1 - Value;
                    }
                }
            }
        }

        public void SetGradient(Color[] keyColors, float[] keyColorsPositions = null)
        {
            gradientKeyColors = keyColors;
            if (keyColorsPositions == null)
            {
                // With no positions given, the keys are spaced uniformly along the gradient.
                keyColorsPositions = Graphics2DUtils.GetUniformGradientLocations(keyColors.Length);
            }

            gradientKeyColorsPositions = keyColorsPositions;
            // The texture is not rebuilt here but on the next Update, so the dot keeps its old
            // color until then.
            needsUpdateBackgroundTexture = true;
        }

        protected override void Initialize()
        {
            base.Initialize();
            Handle.BackgroundColor = Color.white;
            Handle.AddComponent<MouseOverPointer>();
            // The fill bar is hidden because the background texture itself shows the color range.
            Fill.Active = false;
            // The dot is a child of the handle, so it moves with it.
            handleColorDot = UIRect.Create<UIView>(Handle.transform, "handleColorDot");
            handleColorDot.BackgroundColor = Color.black;
            OnValueChanged.AddListener(UpdateColorDot);
        }

        protected override void Update()
        {
            base.Update();
            UpdateBackgroundTextureIfNeeded();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            UpdateHandleSize();
            // The slide area is shortened by one dot size and recentered, so the handle center
            // stops half a dot inside each end: a 300-wide background with a 20-wide dot gives a
            // 280-wide area.
            if (Horizontal)
            {
                HandleSlideArea.Width = Background.Width - handleColorDot.Width;
                HandleSlideArea.CenterX = Background.CenterX;
            }
            else
            {
                HandleSlideArea.Height = Background.Height - handleColorDot.Height;
                HandleSlideArea.CenterY = Background.CenterY;
            }
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            needsUpdateBackgroundTexture = true;
        }

        public void UpdateBackgroundTextureIfNeeded()
        {
            if (needsUpdateBackgroundTexture)
            {
                UpdateBackgroundTexture();
            }
        }

        private void UpdateColorDot(float handlePosition)
        {
            if (gradient == null)
            {
                return;
            }
            // The position is clamped and scaled to 0..255, the last index of the 256-entry
            // gradient; 0.5 gives round(127.5) = 128.
            handlePosition = Mathf.Clamp01(handlePosition);
            var colorIndex = (int) Mathf.Round((Reverse ? (1 - handlePosition) : handlePosition) * 255);
            handleColorDot.BackgroundColor = gradient[colorIndex];
            // Listeners get the dot's new color after each value change and after each texture
            // rebuild.
            ColorChanged?.Invoke(handleColorDot.BackgroundColor);
        }

        private void UpdateHandleSize()
        {
            var handleSize = HandleSize;
            var halfHandleSize = handleSize * .5f;
            // The dot side is BackgroundThickness when the handle is thicker than the track,
            // otherwise half the handle: handle 30 over a track of 20 gives 20, handle 16 over 20
            // gives 8. A radius of half the width makes it round.
            handleColorDot.Size = Vector2.one * (handleSize > BackgroundThickness ? BackgroundThickness : halfHandleSize);
            handleColorDot.Center = Vector2.one * halfHandleSize;
            handleColorDot.SetCornerRadius(handleColorDot.Width * .5f);
            Handle.SetCornerRadius(halfHandleSize);
        }

        private void UpdateBackgroundTexture()
        {
            // The flag is cleared before the length check, so a rebuild skipped for zero length
            // waits for the next size change or SetGradient.
            needsUpdateBackgroundTexture = false;
            // A zero length would divide by zero in the next step.
            if (HandleSlideAreaLength == 0)
            {
                return;
            }
            // Half of the handle's overhang around the dot, as a fraction of the slide length:
            // handle 30, dot 20 and length 280 give 10 × 0.5 / 280 ≈ 0.018.
            var scaledHandleSize = (HandleSize - handleColorDot.Width) * .5f / HandleSlideAreaLength;
            // The first and last keys are duplicated and pinned to 0 and 1, and their original
            // positions are overwritten with s and 1 − s, so solid end colors fill the part of the
            // track the handle overhangs. Keys red, green, blue at 0, 0.5, 1 become red, red,
            // green, blue, blue at 0, s, 0.5, 1 − s, 1.
            var colors = new List<Color> {gradientKeyColors.First()};
            colors.AddRange(gradientKeyColors);
            colors.Add(gradientKeyColors.Last());
            var positions = new List<float> {0f};
            positions.AddRange(gradientKeyColorsPositions);
            positions.Add(1f);
            positions[1] = scaledHandleSize;
            positions[positions.Count-2] = 1 - scaledHandleSize;
            gradient = Graphics2DUtils.CreateLinearGradientPixels(GradientMaxColorCount, colors.ToArray(), positions.ToArray());
            if (Reverse)
            {
                Array.Reverse(gradient);
            }
            // The value has not changed, so the dot is recolored here from the new gradient.
            UpdateColorDot(Value);
            var cornerRadius = BackgroundThickness * .5f;
            var border = cornerRadius * Vector4.one;
            // The texture is the background size rounded up, with half the track thickness as the
            // border on every side.
            var texture = PeldaRia.Utils.UIUtils.CreateTexture2D((int)Mathf.Ceil(Background.Width), (int)Mathf.Ceil(Background.Height), border);
            var pixels = texture.GetPixels();
            var width = texture.width;
            var height = texture.height;
            for (var y = 0; y < height; ++y)
            {
                for (var x = 0; x < width; ++x)
                {
                    var pixelIndex = y * width + x;
                    // Integer math maps each column, or row for vertical sliders, onto the 256
                    // entries: on a 300-wide texture x = 299 gives 299 × 256 / 300 = 255, and
                    // since x stays below the width the index stays below 256.
                    var gradientIndex = (Horizontal ? x : y) * GradientMaxColorCount / (Horizontal ? width : height);
                    // Only RGB is replaced; the alpha that CreateTexture2D produced for each pixel
                    // is kept.
                    pixels[pixelIndex] = new Color(gradient[gradientIndex].r, gradient[gradientIndex].g, gradient[gradientIndex].b, pixels[pixelIndex].a);
                }
            }
            texture.SetPixels(pixels);
            texture.Apply();

            var prevSprite = Background.BackgroundSprite;
            // Unity gives negative instance IDs to objects created at runtime, so only such a
            // previous texture is destroyed, never a loaded asset.
            if (prevSprite != null && prevSprite.texture != null && prevSprite.texture.GetInstanceID() < 0)
            {
                UnityEngine.Object.Destroy(prevSprite.texture);
            }
            Background.BackgroundSprite = PeldaRia.Utils.UIUtils.CreateSprite(texture);
        }
    }
}
