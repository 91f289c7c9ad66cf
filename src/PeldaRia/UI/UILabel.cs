/*
 * Wraps a TextMeshProUGUI added in Awake, passing most properties straight through to it, while
 * Alignment, HorizontalOverflow and VerticalOverflow keep their own value and translate it into
 * the component's settings. GetTrimmedSize measures the text's preferred size, briefly resizing
 * the view to read the height at the chosen width, and TrimSize and TrimHeight apply that
 * measurement. Awake must run before any property is touched, since each of them reads
 * TextComponent.
 */
using TMPro;
using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// A text view on a TextMeshProUGUI. TrimSize sizes it to its text (the text component's
    /// preferred size; with a width limit the text wraps at that width when wrapping is on).
    /// </summary>
    public class UILabel : UIView
    {
        /// <summary>
        /// Stored here rather than read back, because the component has only a wrapping flag; Awake
        /// pushes this default into the component.
        /// </summary>
        private HorizontalWrapMode horizontalOverflow = HorizontalWrapMode.Overflow;

        private VerticalWrapMode verticalOverflow = VerticalWrapMode.Overflow;

        private TextAnchor alignment = TextAnchor.UpperLeft;

        public TextMeshProUGUI TextComponent { get; private set; }

        public string Text
        {
            get => TextComponent.text;
            set => TextComponent.text = value;
        }

        public Color Color
        {
            get => TextComponent.color;
            set => TextComponent.color = value;
        }

        public float FontSize
        {
            get => TextComponent.fontSize;
            set => TextComponent.fontSize = value;
        }

        public TMP_FontAsset Font
        {
            get => TextComponent.font;
            set => TextComponent.font = value;
        }

        public FontStyles FontStyle
        {
            get => TextComponent.fontStyle;
            set => TextComponent.fontStyle = value;
        }

        public TextAnchor Alignment
        {
            get => alignment;
            set
            {
                alignment = value;
                // TextAnchor runs row by row from UpperLeft (0) to LowerRight (8), so value % 3
                // picks the column and value / 3 the row; MiddleRight (5) gives column 2, Right,
                // and row 1, Middle.
                int column = (int)value % 3;
                int row = (int)value / 3;
                TextComponent.horizontalAlignment = column == 0 ? HorizontalAlignmentOptions.Left : column == 1 ? HorizontalAlignmentOptions.Center : HorizontalAlignmentOptions.Right;
                TextComponent.verticalAlignment = row == 0 ? VerticalAlignmentOptions.Top : row == 1 ? VerticalAlignmentOptions.Middle : VerticalAlignmentOptions.Bottom;
            }
        }

        public HorizontalAlignmentOptions HorizontalAlignment
        {
            get => TextComponent.horizontalAlignment;
            set => TextComponent.horizontalAlignment = value;
        }

        public VerticalAlignmentOptions VerticalAlignment
        {
            get => TextComponent.verticalAlignment;
            set => TextComponent.verticalAlignment = value;
        }

        /// <summary>
        /// Wrap makes the text wrap at the label's width, Overflow keeps each line whole.
        /// </summary>
        public HorizontalWrapMode HorizontalOverflow
        {
            get => horizontalOverflow;
            set
            {
                horizontalOverflow = value;
                // Any mode other than Wrap turns wrapping off.
                TextComponent.enableWordWrapping = value == HorizontalWrapMode.Wrap;
            }
        }

        public VerticalWrapMode VerticalOverflow
        {
            get => verticalOverflow;
            set
            {
                verticalOverflow = value;
                // Only Truncate truncates; every other mode lets the text overflow.
                TextComponent.overflowMode = value == VerticalWrapMode.Truncate ? TextOverflowModes.Truncate : TextOverflowModes.Overflow;
            }
        }

        public TextOverflowModes OverflowMode
        {
            // Writes the component directly, so VerticalOverflow keeps reporting whatever was last
            // set through it.
            get => TextComponent.overflowMode;
            set => TextComponent.overflowMode = value;
        }

        public bool EnableWordWrapping
        {
            // Bypasses horizontalOverflow in the same way, so HorizontalOverflow can then disagree
            // with the component.
            get => TextComponent.enableWordWrapping;
            set => TextComponent.enableWordWrapping = value;
        }

        public bool EnableAutoSizing { get; set; }

        public float FontSizeMin { get; set; } = 10f;

        public float FontSizeMax { get; set; } = 72f;

        public bool RichText { get; set; }

        /// <summary>
        /// The size the text takes: its widest line, and its lines' height when wrapped at
        /// maxWidth (no limit when not given).
        /// </summary>
        public Vector2 GetTrimmedSize(float maxWidth = float.MaxValue)
        {
            float width = Mathf.Min(TextComponent.preferredWidth, maxWidth);
            // The preferred height depends on the width when wrapping is on, so the view is set to
            // the chosen width for the measurement and its old size is restored; with
            // preferredWidth 300 and maxWidth 200, the lines are measured wrapped at 200. Each
            // size change marks NeedsLayoutChildren.
            Vector2 size = Size;
            Width = width;
            float height = TextComponent.preferredHeight;
            Size = size;
            return new Vector2(width, height);
        }

        public void TrimSize(float maxWidth = float.MaxValue)
        {
            Size = GetTrimmedSize(maxWidth);
        }

        /// <summary>
        /// Keeps the width and sets the height the text takes at it.
        /// </summary>
        public void TrimHeight()
        {
            // Measured at the current Width, which stays unchanged.
            Height = TextComponent.preferredHeight;
        }

        protected override void Awake()
        {
            base.Awake();
            TextComponent = gameObject.AddComponent<TextMeshProUGUI>();
            TextComponent.text = string.Empty;
            // Replays the stored defaults into the new component; these setters need the component
            // to exist first.
            Alignment = alignment;
            HorizontalOverflow = horizontalOverflow;
        }
    }
}
