using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// An image followed by a label, Space apart, both centred on the view's height; the pair
    /// sits at the left, centre or right of the view's width.
    /// </summary>
    public class UIImageLabel : UIView
    {
        private float space;

        private HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left;

        public UIImage Image { get; private set; }

        public UILabel Label { get; private set; }

        public string Text
        {
            get => Label.Text;
            set => Label.Text = value;
        }

        public Sprite Sprite
        {
            get => Image.Sprite;
            set => Image.Sprite = value;
        }

        public float Space
        {
            get => space;
            set
            {
                space = value;
                NeedsLayoutChildren = true;
            }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get => horizontalAlignment;
            set
            {
                horizontalAlignment = value;
                NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// Sizes the label to its text and the view to the pair.
        /// </summary>
        public void TrimSize()
        {
            float imageWidth = ImageWidth();
            Label.TrimSize();
            Size = new Vector2(imageWidth + Label.Width, Mathf.Max(Image.Active ? Image.Height : 0f, Label.Height));
            LayoutChildren();
        }

        protected override void Initialize()
        {
            base.Initialize();
            Image = Create<UIImage>(transform, "image");
            Label = Create<UILabel>(transform, "label");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            float imageWidth = ImageWidth();
            float contentWidth = imageWidth + Label.Width;
            float left = horizontalAlignment == HorizontalAlignment.Left ? 0f : (Width - contentWidth) / 2f;
            Image.Left = left;
            Image.CenterY = Height / 2f;
            Label.Left = left + imageWidth;
            Label.CenterY = Height / 2f;
        }

        // The image's width and the space after it, or nothing when the image is not shown.
        private float ImageWidth()
        {
            return Image.Active ? Image.Width + space : 0f;
        }
    }
}
