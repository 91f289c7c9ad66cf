/*
 * A recycled row of the riders list. Set stores the rider's id and refreshes the labels, avatar
 * and flag, and a click on the row reports that stored id through ClickedAction. LayoutChildren
 * lines up the rank, avatar and flag from the left, then splits the remaining width evenly between
 * name and team.
 */
using System;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Training.RidersList
{
    /// <summary>
    /// A row of the riders list: rank (none while 0 or less), avatar in the rider's colour, flag,
    /// name and team, on alternating backgrounds.
    /// </summary>
    public class RiderListViewItem : UIListViewItem
    {
        public const float ViewHeight = 44f;

        private UILabel rankLabel;
        private AvatarView avatar;
        private CountryFlagImage flagImage;
        private UILabel nameLabel;
        private UILabel teamLabel;
        /// <summary>
        /// Kept so a click reports the rider this row shows now, even after the row was recycled
        /// for another rider.
        /// </summary>
        private int riderId;

        public Action<int> ClickedAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            Height = ViewHeight;

            rankLabel = LabelFactory.Create(transform, 16, FontTypeFace.Monospaced);
            rankLabel.name = nameof(rankLabel);
            rankLabel.Color = Colors.White;
            rankLabel.Alignment = TextAnchor.MiddleRight;

            avatar = UIRect.Create<AvatarView>(transform, nameof(avatar));
            avatar.BorderWidth = 2;
            avatar.Size = new Vector2(34, 34);

            flagImage = UIRect.Create<CountryFlagImage>(transform, nameof(flagImage));
            flagImage.Size = new Vector2(24, 16);

            nameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            nameLabel.name = nameof(nameLabel);
            nameLabel.Color = Colors.White;
            nameLabel.Alignment = TextAnchor.MiddleLeft;

            teamLabel = LabelFactory.Create(transform, 14, FontTypeFace.Proportional);
            teamLabel.name = nameof(teamLabel);
            teamLabel.Color = Colors.White70;
            teamLabel.Alignment = TextAnchor.MiddleLeft;
        }

        public void Set(RiderWrapper rider, int rank, int row)
        {
            riderId = rider.Id;
            // The background follows the row index, not the rider, so the stripes stay regular
            // when the list is filtered.
            BackgroundColor = row % 2 == 0 ? Colors.Black25 : Colors.Black50;
            // A rank of 0 or less, which the list gives when it has no rank function, leaves the
            // label empty; otherwise 3 prints as "3.".
            rankLabel.Text = rank > 0 ? $"{rank}." : string.Empty;
            avatar.Url = rider.AvatarUrl;
            avatar.BorderColor = rider.UserColor;
            flagImage.CountryCode = rider.CountryCode;
            nameLabel.Text = rider.NameLong;
            teamLabel.Text = rider.Team;
            NeedsLayoutChildren = true;
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            ClickedAction?.Invoke(riderId);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            rankLabel.Size = new Vector2(48, Height);
            avatar.Left = rankLabel.Right + 8;
            avatar.CenterY = Height / 2f;
            flagImage.Left = avatar.Right + 8;
            flagImage.CenterY = Height / 2f;
            // Takes the width right of the flag, less 24 pixels for gaps, and halves it between
            // name and team, never going negative. Example: a width of 600 with the flag ending at
            // 122 gives (600 - 122 - 24) / 2 = 227 each.
            float textWidth = Mathf.Max(0, (Width - flagImage.Right - 24) / 2f);
            nameLabel.Size = new Vector2(textWidth, Height);
            nameLabel.Left = flagImage.Right + 8;
            teamLabel.Size = new Vector2(textWidth, Height);
            teamLabel.Left = nameLabel.Right + 8;
        }
    }
}
