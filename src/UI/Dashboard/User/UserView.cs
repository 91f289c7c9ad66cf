/*
 * A clickable user button with the avatar on the left and the text to its right. SetUserData fills
 * in the name and the avatar URL. SetCareerData fills in the badge and level line and always makes
 * them visible. HideCareerInfo toggles them and sets the flag that LayoutChildren reads to choose
 * between one name line centred on the avatar and a name line above a badge row. Every setter only
 * marks the layout dirty, so positions change on the next layout pass.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Dashboard.User
{
    /// <summary>
    /// The dashboard's user button: avatar and user name, with the career badge, level and level
    /// title below the name while career info is shown. Clicking it raises UserViewClicked.
    /// </summary>
    public class UserView : UIButton
    {
        private const float AvatarSize = 64f;

        private const float BadgeSize = 28f;

        private const float Spacing = 12f;

        private AvatarView avatar;

        private UILabel nameLabel;

        private UICachedImageView badgeImage;

        private UILabel levelLabel;

        /// <summary>
        /// Defaults to false, so the two-line layout is used until HideCareerInfo(true) is called.
        /// </summary>
        private bool careerInfoHidden;

        public event Action UserViewClicked;

        protected override void Initialize()
        {
            base.Initialize();

            avatar = Create<AvatarView>(transform, "avatar");
            avatar.Size = new Vector2(AvatarSize, AvatarSize);

            nameLabel = LabelFactory.Create(transform, 22, Fonts.WorkSansBold);
            nameLabel.name = "nameLabel";
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            // Overflow lets a long name draw past the label width instead of wrapping.
            nameLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;

            badgeImage = Create<UICachedImageView>(transform, "badgeImage");
            badgeImage.Size = new Vector2(BadgeSize, BadgeSize);

            levelLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            levelLabel.name = "levelLabel";
            levelLabel.Alignment = TextAnchor.MiddleLeft;
            levelLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;

            // The null-conditional invoke means a click with no subscriber does nothing.
            OnClick.AddListener(() => UserViewClicked?.Invoke());
        }

        public void SetUserData(string username, string avatarUrl)
        {
            nameLabel.Text = username;
            avatar.Url = avatarUrl;
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Shows the career info again if it was hidden.
        /// </summary>
        public void SetCareerData(string badgeUrl, int level, string title, Color color)
        {
            badgeImage.Url = badgeUrl;
            // For example, level 12 with the title "Climber" shows as "12 Climber".
            levelLabel.Text = level + " " + title;
            levelLabel.Color = color;
            HideCareerInfo(false);
        }

        public void HideCareerInfo(bool hide)
        {
            careerInfoHidden = hide;
            badgeImage.Active = !hide;
            levelLabel.Active = !hide;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            avatar.Left = Spacing;
            avatar.CenterY = Height / 2f;

            float textLeft = avatar.Right + Spacing;
            // Example: at Width 300, the 64 px avatar at 12 ends at 76, so the text starts at 88
            // and gets 300-88-12 = 200 px.
            float textWidth = Mathf.Max(0f, Width - textLeft - Spacing);
            nameLabel.Size = new Vector2(textWidth, 28f);
            nameLabel.Left = textLeft;

            if (careerInfoHidden)
            {
                // Without career info the name is centred on the avatar.
                nameLabel.CenterY = avatar.CenterY;
                return;
            }

            // The name ends at the avatar's centre and the badge starts 2 px below it, so the two
            // lines sit on either side of the avatar's middle.
            nameLabel.Bottom = avatar.CenterY;
            badgeImage.Left = textLeft;
            badgeImage.Top = avatar.CenterY + 2f;
            // The level text gets the text width less the badge and its 6 px gap, so 200 px leaves
            // 166, clamped at 0.
            levelLabel.Size = new Vector2(Mathf.Max(0f, textWidth - BadgeSize - 6f), BadgeSize);
            levelLabel.Left = badgeImage.Right + 6f;
            levelLabel.CenterY = badgeImage.CenterY;
        }
    }
}
