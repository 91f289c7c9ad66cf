/*
 * Wraps a RawImage that Awake adds to the view's own object. Texture and Color pass straight
 * through to it. SetColorAnimated fades Color through the inherited Animate helper, with a
 * per-step callback and an optional completion action.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A view showing a texture through a RawImage on its own object.
    /// </summary>
    public class UIRawImage : UIView
    {
        private Coroutine colorAnimation;

        public RawImage RawImageComponent { get; private set; }

        public Texture Texture
        {
            get => RawImageComponent.texture;
            set => RawImageComponent.texture = value;
        }

        public Color Color
        {
            get => RawImageComponent.color;
            set => RawImageComponent.color = value;
        }

        /// <summary>
        /// The part of the texture shown, in texture coordinates (0..1).
        /// </summary>
        public Rect UvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        /// <summary>
        /// A fade still running is stopped first, so two fades never write Color at once.
        /// </summary>
        public void SetColorAnimated(Color color, float duration = 0.3f, Action completed = null)
        {
            if (colorAnimation != null)
            {
                StopCoroutine(colorAnimation);
            }
            // The start colour is captured at the time of the call, not when the fade starts to
            // run.
            Color from = Color;
            // Each channel, alpha included, moves by t times the difference. For t = 0.5, from
            // (0,0,0,1) to (1,1,1,1) gives (0.5,0.5,0.5,1).
            colorAnimation = Animate(duration, t => Color = new Color(
                from.r + (color.r - from.r) * t,
                from.g + (color.g - from.g) * t,
                from.b + (color.b - from.b) * t,
                from.a + (color.a - from.a) * t), completed);
        }

        protected override void Awake()
        {
            base.Awake();
            // Added in Awake so the component exists before Texture or Color is read; before then
            // they would dereference null.
            RawImageComponent = gameObject.AddComponent<RawImage>();
        }
    }
}
