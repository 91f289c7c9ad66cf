using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// A view with an image inside it, kept at the view's size less Insets.
    /// </summary>
    public class UIImageView : UIView
    {
        private Insets insets = Insets.zero;

        public UIImage Image { get; private set; }

        public Sprite Sprite
        {
            get => Image.Sprite;
            set => Image.Sprite = value;
        }

        private Color color = Color.white;

        /// <summary>
        /// The colour the image is tinted with.
        /// </summary>
        public virtual Color Color
        {
            get => color;
            set
            {
                color = value;
                Image.Color = value;
            }
        }

        /// <summary>
        /// Color always tints the image; the route profile's views override this to say so too.
        /// </summary>
        public virtual bool Tinted
        {
            get => true;
            set => throw new System.NotSupportedException();
        }

        public Insets Insets
        {
            get => insets;
            set
            {
                insets = value;
                NeedsLayoutChildren = true;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            Image = Create<UIImage>(transform, "image");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Image.Size = new Vector2(Mathf.Max(0f, Width - insets.leftRight), Mathf.Max(0f, Height - insets.topBottom));
            Image.Position = new Vector2(insets.left, insets.top);
        }
    }
}
