// Stand-in for TextMesh Pro's TMP_Text: the base of TextMesh Pro texts, keeping the string and how it is set; its preferred size is measured from the text's length and font size.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private string current = "";

        public virtual string text
        {
            get => current;
            set => current = value ?? "";
        }

        public TMP_FontAsset font { get; set; }

        public float fontSize { get; set; } = 36f;

        public FontStyles fontStyle { get; set; } = FontStyles.Normal;

        public HorizontalAlignmentOptions horizontalAlignment { get; set; } = HorizontalAlignmentOptions.Left;

        public VerticalAlignmentOptions verticalAlignment { get; set; } = VerticalAlignmentOptions.Top;

        public TextAlignmentOptions alignment
        {
            get => (TextAlignmentOptions)((int)horizontalAlignment | (int)verticalAlignment);
            set
            {
                horizontalAlignment = (HorizontalAlignmentOptions)((int)value & 0xFF);
                verticalAlignment = (VerticalAlignmentOptions)((int)value & 0xFF00);
            }
        }

        public float lineSpacing { get; set; }

        public bool enableWordWrapping { get; set; } = true;

        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;

        public float preferredWidth => TextMeasure.Width(text, fontSize);

        // Wrapped at the text's own width when word wrapping is on.
        public float preferredHeight => TextMeasure.Height(text, fontSize, enableWordWrapping && rectTransform != null ? rectTransform.rect.width : 0f);
    }
}
