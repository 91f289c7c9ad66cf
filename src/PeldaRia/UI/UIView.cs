using System;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A UIRect that can show a background: colour or sprite, rounded corners and a border (kept, nothing is
    /// drawn here), and can clip its children. The background is an Image on the view's own object,
    /// added the first time one of these is set.
    /// </summary>
    public class UIView : UIRect
    {
        private Image background;

        private Mask mask;

        private Vector4 cornerRadius;

        private Coroutine backgroundColorAnimation;

        private Color borderColor = Color.clear;

        private float borderWidth;

        public Color BackgroundColor
        {
            get => background != null ? background.color : Color.clear;
            set => Background().color = value;
        }

        public Sprite BackgroundSprite
        {
            get => background != null ? background.sprite : null;
            set => Background().sprite = value;
        }

        /// <summary>
        /// The radii of the four corners (top-left, top-right, bottom-right, bottom-left).
        /// </summary>
        public Vector4 CornerRadius
        {
            get => cornerRadius;
            set
            {
                Background();
                cornerRadius = value;
            }
        }

        public Color BorderColor
        {
            get => borderColor;
            set
            {
                Background();
                borderColor = value;
            }
        }

        public float BorderWidth
        {
            get => borderWidth;
            set
            {
                Background();
                borderWidth = value;
            }
        }

        public bool MaskChildren
        {
            get => mask != null && mask.enabled;
            set
            {
                if (mask == null && value)
                {
                    Background();
                    mask = gameObject.AddComponent<Mask>();
                }
                if (mask != null)
                {
                    mask.enabled = value;
                }
            }
        }

        /// <summary>
        /// Whether the view's own graphics catch the pointer.
        /// </summary>
        public bool RaycastTarget
        {
            get
            {
                Graphic graphic = GetComponent<Graphic>();
                return graphic != null && graphic.raycastTarget;
            }
            set
            {
                foreach (Graphic graphic in GetComponents<Graphic>())
                {
                    graphic.raycastTarget = value;
                }
            }
        }

        /// <summary>
        /// Rounds every corner by radius; float.MaxValue asks for fully rounded ends.
        /// </summary>
        public virtual void SetCornerRadius(float radius)
        {
            CornerRadius = new Vector4(radius, radius, radius, radius);
        }

        public void SetBackgroundColorAnimated(Color color, float duration)
        {
            if (backgroundColorAnimation != null)
            {
                StopCoroutine(backgroundColorAnimation);
            }
            Color from = BackgroundColor;
            backgroundColorAnimation = Animate(duration, t => BackgroundColor = new Color(
                from.r + (color.r - from.r) * t,
                from.g + (color.g - from.g) * t,
                from.b + (color.b - from.b) * t,
                from.a + (color.a - from.a) * t), null);
        }

        /// <summary>
        /// The Image that draws the background, added on first use.
        /// </summary>
        protected Image Background()
        {
            if (background == null)
            {
                background = gameObject.AddComponent<Image>();
                background.color = Color.clear;
            }
            return background;
        }
    }
}
