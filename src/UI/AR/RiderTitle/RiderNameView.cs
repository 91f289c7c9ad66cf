/*
 * Initialize adds the canvas and collider, then creates the avatar and the label. The Set methods
 * pass values to them. TrimSize must be called after the name changes, since only it recomputes
 * the pill width and the collider. LayoutChildren then places the avatar near the left edge and
 * the label after it, both centred vertically.
 */
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.AR.RiderTitle
{
    /// <summary>
    /// The title floating above an AR rider: avatar and short name on a pill, on its own world-space
    /// canvas, with a collider of its size so that occlusion raycasts can hit it.
    /// </summary>
    public class RiderNameView : UIView
    {
        private const float Height26 = 26f;
        private const float AvatarSize = 22f;
        private const float Space = 6f;

        private AvatarView avatarView;
        private BoxCollider boxCollider;

        public UILabel NameLabel { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            Canvas canvas = AddComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            boxCollider = AddComponent<BoxCollider>();

            avatarView = UIRect.Create<AvatarView>(transform, "avatarView");
            avatarView.Size = new Vector2(AvatarSize, AvatarSize);

            NameLabel = LabelFactory.Create(transform, 14, FontTypeFace.Proportional);
            NameLabel.name = nameof(NameLabel);
            NameLabel.Color = Colors.White;
            NameLabel.Alignment = TextAnchor.MiddleLeft;
            // Height is fixed here; the width comes only from TrimSize.
            Height = Height26;
        }

        public void SetName(string riderName)
        {
            // Setting the name does not resize the pill.
            NameLabel.Text = riderName;
        }

        public void SetAvatarUrl(string url)
        {
            avatarView.Url = url;
        }

        public void SetAvatarResourceIcon(AvatarView.IconType iconType)
        {
            avatarView.SetResourceIcon(iconType);
        }

        public void SetAvatarBorderColor(Color color)
        {
            avatarView.BorderColor = color;
        }

        public void SetAvatarBorderWidth(float width)
        {
            avatarView.BorderWidth = width;
        }

        /// <summary>
        /// Sizes the pill to the avatar and the name.
        /// </summary>
        public void TrimSize()
        {
            NameLabel.TrimSize();
            // Width = 8 inset + 22 avatar + 6 gap + label + 13 end padding. A 50-wide name gives 8
            // + 22 + 6 + 50 + 13 = 99.
            Size = new Vector2(2 * (Height26 - AvatarSize) + AvatarSize + Space + NameLabel.Width + Height26 / 2f, Height26);
            // The collider follows the new size so raycasts hit exactly the drawn pill.
            boxCollider.size = Size;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // (26 - 22) / 2 puts the avatar 2 in from the left, centred in the height.
            avatarView.Left = (Height - AvatarSize) / 2f;
            avatarView.CenterY = Height / 2f;
            // The label starts 6 past the avatar's right edge.
            NameLabel.Left = avatarView.Right + Space;
            NameLabel.CenterY = Height / 2f;
        }
    }
}
