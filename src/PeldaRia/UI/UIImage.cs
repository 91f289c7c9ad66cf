using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A view showing a sprite through an Image on its own object.
    /// </summary>
    public class UIImage : UIView
    {
        public Image ImageComponent { get; private set; }

        public Sprite Sprite
        {
            get => ImageComponent.sprite;
            set => ImageComponent.sprite = value;
        }

        public Color Color
        {
            get => ImageComponent.color;
            set => ImageComponent.color = value;
        }

        public Image.Type ImageType
        {
            get => ImageComponent.type;
            set => ImageComponent.type = value;
        }

        public Image.FillMethod FillMethod
        {
            get => ImageComponent.fillMethod;
            set => ImageComponent.fillMethod = value;
        }

        public float FillAmount
        {
            get => ImageComponent.fillAmount;
            set => ImageComponent.fillAmount = value;
        }

        public bool FillClockwise
        {
            get => ImageComponent.fillClockwise;
            set => ImageComponent.fillClockwise = value;
        }

        public int FillOrigin
        {
            get => ImageComponent.fillOrigin;
            set => ImageComponent.fillOrigin = value;
        }

        public bool PreserveAspect
        {
            get => ImageComponent.preserveAspect;
            set => ImageComponent.preserveAspect = value;
        }

        /// <summary>
        /// The sprite's size in pixels. Art is not shipped here (every sprite is a blank
        /// placeholder without pixels), so it is zero.
        /// </summary>
        public Vector2 NativeSize => Vector2.zero;

        /// <summary>
        /// Shrinks the longer side so that the size takes the sprite's aspect ratio.
        /// </summary>
        public void TrimSize()
        {
            Vector2 native = NativeSize;
            if (native.x <= 0f || native.y <= 0f || Width <= 0f || Height <= 0f)
            {
                return;
            }
            float scale = Mathf.Min(Width / native.x, Height / native.y);
            Size = native * scale;
        }

        protected override void Awake()
        {
            base.Awake();
            ImageComponent = gameObject.AddComponent<Image>();
        }
    }
}
