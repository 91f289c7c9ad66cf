using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// A view with a raw image inside it, kept at the view's size.
    /// </summary>
    public class UIRawImageView : UIView
    {
        public UIRawImage RawImage { get; private set; }

        public Texture Texture
        {
            get => RawImage.Texture;
            set => RawImage.Texture = value;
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
                RawImage.Color = value;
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

        /// <summary>
        /// Sizes the view to the texture's aspect ratio, as large as fits in maxWidth x maxHeight;
        /// with fill, or without a texture, the view takes the whole box.
        /// </summary>
        public void TrimSize(float maxWidth, float maxHeight, bool fill = false)
        {
            Texture texture = Texture;
            if (fill || texture == null || texture.width <= 0 || texture.height <= 0)
            {
                Size = new Vector2(maxWidth, maxHeight);
                return;
            }
            float scale = Mathf.Min(maxWidth / texture.width, maxHeight / texture.height);
            Size = new Vector2(texture.width * scale, texture.height * scale);
        }

        protected override void Initialize()
        {
            base.Initialize();
            RawImage = Create<UIRawImage>(transform, "rawImage");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            RawImage.Size = Size;
            RawImage.Position = Vector2.zero;
        }
    }
}
