/*
 * Builds and lays out one rounded card of the avatar-part lists. The card holds an image on the
 * left, a title and a smaller description to its right, and a border that marks selection.
 * Initialize creates the child views in code. The setters change content and flag
 * NeedsLayoutChildren, and LayoutChildren recomputes positions from the current Width and Height.
 * Subclasses reserve room on the right through the virtual GetMax…LabelRight methods and restyle
 * selection through UpdateSelected. The card's Button calls Select, and the pointer-click and
 * submit overrides are empty.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile.AvatarSetup.Common {
    public class BasePartListViewItem : UIListViewItem {

        /// <summary>
        /// Row height. At this height the card inside is 168 tall (see GetContentViewHeight).
        /// </summary>
        public const int DefaultHeight = 200;
        public const int ContentInset = 16;
        /// <summary>
        /// Serves as the image's left margin, the gap after the image, and the labels' right
        /// margin.
        /// </summary>
        protected const int RightInset = 32;

        private const int ImageSize = 104;

        public bool IsSelected { get; private set; }

        protected UIView contentView;
        protected Button button;
        protected UICachedRawImageView imageView;
        protected UILabel titleLabel;
        protected UILabel descriptionLabel;

        public override Selectable SelectableComponent {
            get {
                return button;
            }
        }

        protected override void Initialize() {
            base.Initialize();

            BackgroundColor = Colors.Clear;
            Height = DefaultHeight;

            // The card is a child view, so it can be shorter than the row and centered in it. At
            // height 200 that leaves 16 free above and below.
            contentView = UIRect.Create<UIView>( transform );
            contentView.name = "contentView";
            contentView.BackgroundColor = Colors.Workouts.Surface;
            contentView.SetCornerRadius( 8 );
            contentView.AddComponent<MouseOverPointer>();

            // The Button sits on the card and is returned as SelectableComponent. Focus and clicks
            // both land on the card, and a click calls Select.
            button = contentView.AddComponent<Button>();
            button.onClick.AddListener( Select );

            imageView = UIRect.Create<UICachedRawImageView>( contentView.transform );
            imageView.name = "imageView";
            imageView.Size = new Vector2( ImageSize, ImageSize );
            // Remote images finish loading later. When one does, the tint is reset and layout is
            // redone.
            imageView.Loaded = () => {
                UpdateImageViewColor();
                NeedsLayoutChildren = true;
            };

            titleLabel = LabelFactory.Create( contentView.transform, ContentInset );
            titleLabel.name = "titleLabel";
            titleLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            titleLabel.VerticalOverflow = VerticalWrapMode.Overflow;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.Color = Colors.Workouts.White;
            titleLabel.Font = Fonts.Workouts.Roboto700;
            titleLabel.FontSize = 24;

            descriptionLabel = LabelFactory.Create( contentView.transform, ContentInset );
            descriptionLabel.name = "descriptionLabel";
            descriptionLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            descriptionLabel.VerticalOverflow = VerticalWrapMode.Overflow;
            descriptionLabel.Alignment = TextAnchor.MiddleLeft;
            descriptionLabel.Color = Colors.Workouts.Light;
            descriptionLabel.Font = Fonts.Workouts.Roboto400;
            descriptionLabel.FontSize = 18;

            // Applies the unselected style. IsSelected starts false.
            UpdateSelected();
        }

        public void SetImage( string url ) {
            // A URL image stays blanked in the background color until loading completes.
            imageView.Url = url;
            UpdateImageViewColor();
        }

        public void SetImage( Texture2D texture ) {
            // A texture given directly is shown at once in white, with no load check.
            imageView.RawImage.Texture = texture;
            imageView.Color = Color.white;
        }

        public void SetTitle( string text ) {
            titleLabel.Text = text;
            NeedsLayoutChildren = true;
        }

        public void SetDescription( string text ) {
            descriptionLabel.Text = text;
            NeedsLayoutChildren = true;
        }

        public void SetSelected( bool selected ) {
            // The same state returns early and skips restyling.
            if ( IsSelected == selected ) {
                return;
            }
            IsSelected = selected;
            UpdateSelected();
        }

        public override void OnPointerClick( PointerEventData eventData ) {
            // description: Workaround to prevent handling events from mouse buttons.
            // Pointer down event triggers Select method, but pointer click do not.
        }

        public override void OnSubmit( BaseEventData eventData ) {
            // description: Workaround to force handling events from gamepad controller.
            // Gamepad triggers unwanted OnSubmit event which triggers Select method.
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            float contentViewHeight = GetContentViewHeight();

            // The card fills the row's width at the card height and is centered in the row.
            contentView.Size = new Vector2( Width, contentViewHeight );
            contentView.Center = Size / 2;

            // The image is fixed at 104x104, placed 32 from the card's left edge and centered
            // vertically.
            imageView.TrimSize( ImageSize, ImageSize );
            imageView.Left = RightInset;
            imageView.CenterY = contentViewHeight / 2;

            // Labels start at 32 + 104 + 32 + 16 = 184 from the card's left. For a row 600 wide,
            // the title gets 568 - 184 = 384.
            float labelAreaLeft = imageView.Right + RightInset + ContentInset;
            float labelAreaRight = GetMaxTitleLabelRight();
            // Clamped at zero, so a very narrow row gives zero width instead of a negative one.
            float labelWidth = Mathf.Max( 0, labelAreaRight - labelAreaLeft );

            titleLabel.TrimSize();
            titleLabel.Width = labelWidth;
            titleLabel.Left = labelAreaLeft;

            // The description's right edge is asked for separately, so a subclass can give it a
            // different limit from the title.
            labelAreaRight = GetMaxDescriptionLabelRight();
            labelWidth = Mathf.Max( 0, labelAreaRight - labelAreaLeft );

            descriptionLabel.TrimSize( labelWidth );
            descriptionLabel.Left = labelAreaLeft;

            // The vertical placement below depends on which labels have text.
            bool hasTitle = titleLabel.Text.Length > 0;
            bool hasDescription = descriptionLabel.Text.Length > 0;

            if ( hasTitle && hasDescription ) {

                const int titleDescriptionPadding = ContentInset;
                const int descriptionBottomPadding = ContentInset + 8;

                // Caps the description so the block fits the card with 24 of margin, counted
                // twice. For a card of 168 and a title of 28: 168 - 48 - 16 - 28 = 76.
                float maxDescriptionHeight = Mathf.Max( 0, contentViewHeight - 2 * descriptionBottomPadding - titleDescriptionPadding - titleLabel.Height );

                if ( descriptionLabel.Height > maxDescriptionHeight ) {
                    descriptionLabel.Height = maxDescriptionHeight;
                }

                float totalHeight =
                    titleLabel.Height
                    + titleDescriptionPadding
                    + descriptionLabel.Height;

                // Title and description are centered as one block. For a title of 28, padding of
                // 16 and a description of 40, the total is 84. The title top is then (168 - 84) /
                // 2 = 42, and the description top is 42 + 28 + 16 = 86.
                titleLabel.Top = ( contentViewHeight - totalHeight ) / 2;
                descriptionLabel.Top = titleLabel.Bottom + titleDescriptionPadding;

            } else if ( hasTitle ) {

                // A single label is centered on its own. With neither label, nothing is moved.
                titleLabel.CenterY = contentViewHeight / 2;

            } else if ( hasDescription ) {

                descriptionLabel.CenterY = contentViewHeight / 2;
            }
        }

        protected virtual float GetMaxTitleLabelRight() {
            return Width - RightInset;
        }

        protected virtual float GetMaxDescriptionLabelRight() {
            return Width - RightInset;
        }

        protected virtual float GetContentViewHeight() {
            // The card is the row height less 32 (200 - 168), so a taller row gets a taller card.
            return Height - ( DefaultHeight - 168 );
        }

        protected virtual void UpdateSelected() {
            if ( IsSelected ) {
                // A 2-wide accent border marks selection. Width 0 and a clear color remove it.
                contentView.BorderWidth = 2;
                contentView.BorderColor = Colors.Workouts.Jonquil;
            } else {
                contentView.BorderWidth = 0;
                contentView.BorderColor = Colors.Clear;
            }
        }

        // Prevents incorrect image display
        // (for in-game updated images loaded from a web loader).
        private void UpdateImageViewColor () {
            // Until the image loads, the texture is dropped and the image is painted in the item
            // background color, which Initialize sets to clear.
            if ( imageView.IsLoaded ) {
                imageView.Color = Color.white;
            } else {
                imageView.Texture = null;
                imageView.Color = BackgroundColor;
            }
        }
    }
}
