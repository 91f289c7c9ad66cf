/*
 * A fixed-height row of the split results list that the data source recycles and refills through
 * Set. Set changes the texts and colours and flags a layout. LayoutChildren then places the parts
 * from left to right, and the team label takes whatever width the name and time columns leave.
 */
using System;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Spectator.SplitsResults
{
    /// <summary>
    /// A row of the split results: position, a bar in the rider's colour, flag, name, team and
    /// the gap to the first row (the first row shows its time). The followed rider's row is blue.
    /// </summary>
    public class SplitResultListViewItem : UIListViewItem
    {
        /// <summary>
        /// Shared with the data source, which returns it as every row's height.
        /// </summary>
        public const float ViewHeight = 44f;

        private const float PositionWidth = 60f;
        private const float NameLeft = 148f;
        private const float NameWidth = 200f;
        private const float TimeGapWidth = 170f;
        private const float RightInset = 75f;

        private UILabel positionLabel;
        private UIView colorView;
        private CountryFlagImage flagImage;
        private UILabel nameLabel;
        private UILabel teamLabel;
        private UILabel timeGapLabel;

        protected override void Initialize()
        {
            base.Initialize();
            Height = ViewHeight;

            positionLabel = CreateLabel(nameof(positionLabel), TextAnchor.MiddleRight);
            colorView = UIRect.Create<UIView>(transform, nameof(colorView));
            // The colour bar is 12 pixels shorter than the row, leaving 6 above and below once it
            // is centred.
            colorView.Size = new Vector2(4, ViewHeight - 12);
            flagImage = UIRect.Create<CountryFlagImage>(transform, nameof(flagImage));
            flagImage.Size = new Vector2(24, 16);
            nameLabel = CreateLabel(nameof(nameLabel), TextAnchor.MiddleLeft);
            teamLabel = CreateLabel(nameof(teamLabel), TextAnchor.MiddleCenter);
            timeGapLabel = CreateLabel(nameof(timeGapLabel), TextAnchor.MiddleRight);
        }

        public void Set(ResultWrapper result, TimeSpan gap)
        {
            BackgroundColor = result.IsFollowed ? Colors.Blue : Colors.Black80;
            positionLabel.Text = result.Position.ToString();
            colorView.BackgroundColor = result.UserColor;
            flagImage.CountryCode = result.CountryCode;
            nameLabel.Text = result.NameLong;
            teamLabel.Text = result.TeamName;
            // The first position, or any row whose gap is not positive, shows its own time; every
            // other row shows its gap with a plus sign. Example: a gap of 12.4 seconds prints as
            // "+" followed by 12.4 seconds formatted.
            timeGapLabel.Text = result.Position == 1 || gap <= TimeSpan.Zero
                ? TimeFormatter.Format(result.Time.TotalSeconds, TimeFormat.Style13)
                : "+" + TimeFormatter.Format(gap.TotalSeconds, TimeFormat.Style13);
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            positionLabel.Size = new Vector2(PositionWidth, Height);
            // The bar starts 12 pixels after the position column, and the flag 16 pixels after the
            // bar.
            colorView.Left = PositionWidth + 12;
            colorView.CenterY = Height / 2f;
            flagImage.Left = colorView.Right + 16;
            flagImage.CenterY = Height / 2f;
            nameLabel.Size = new Vector2(NameWidth, Height);
            nameLabel.Left = NameLeft;
            timeGapLabel.Size = new Vector2(TimeGapWidth, Height);
            timeGapLabel.Right = Width - RightInset;
            // Team fills the space between the name's right edge and the time column, clamped to
            // zero on narrow rows. Example: with a width of 800, the time column runs from 555 to
            // 725 and the name ends at 348, so the team gets 207.
            teamLabel.Size = new Vector2(Mathf.Max(0, timeGapLabel.Left - nameLabel.Right), Height);
            teamLabel.Left = nameLabel.Right;
        }

        private UILabel CreateLabel(string name, TextAnchor alignment)
        {
            UILabel label = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            label.name = name;
            label.Color = Colors.White;
            label.Alignment = alignment;
            return label;
        }
    }
}
