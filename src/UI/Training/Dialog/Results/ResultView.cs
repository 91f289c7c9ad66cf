/*
 * Draws one row of a results list: finishing position, the rider's avatar with a colored border,
 * the name, the rider's time and, for anyone but the leader, the gap to the leader. Initialize
 * creates the children once with fixed sizes and fonts. Set fills them for a given rider and can
 * be called again to reuse the row. LayoutChildren then places them, with the position, avatar and
 * name along the left and the two time labels stacked at the right.
 */
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using PeldaRia.Utils.Formatters;

namespace Sydenor.UI.Training.Dialog.Results
{
    public class ResultView : UIView
    {
        private const int width = 368;
        private const int height = 44;
        private UILabel positionLabel;
        private AvatarView avatar;
        private UILabel userNameLabel;
        private UILabel userTimeLabel;
        private UILabel userTimeDiffLabel;

        protected override void Initialize()
        {
            base.Initialize();
            Size = new Vector2(width, height);
            positionLabel = LabelFactory.Create(transform, 19, Fonts.DriveMonoExtraBold);
            positionLabel.Size = new Vector2(55, height);
            positionLabel.name = nameof(positionLabel);

            avatar = UIRect.Create<AvatarView>(transform);
            avatar.BorderWidth = 2;
            avatar.Size = new Vector2(28, 28);

            userNameLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            userNameLabel.Size = new Vector2(145, height);
            userNameLabel.Alignment = TextAnchor.MiddleLeft;
            userNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            // The name wraps onto further lines but is cut off vertically, so a long name stays
            // inside the 44-pixel row.
            userNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            userNameLabel.name = nameof(userNameLabel);

            userTimeLabel = LabelFactory.Create(transform, 19, Fonts.DriveMonoExtraBold);
            userTimeLabel.Size = new Vector2(108, 25);
            userTimeLabel.Alignment = TextAnchor.LowerRight;
            userTimeLabel.name = nameof(userTimeLabel);

            userTimeDiffLabel = LabelFactory.Create(transform, 14, Fonts.DriveMonoExtraBold);
            userTimeDiffLabel.Size = new Vector2(108, 20);
            userTimeDiffLabel.Alignment = TextAnchor.UpperRight;
            userTimeDiffLabel.name = nameof(userTimeDiffLabel);
        }

        public void Set(Color backgroundColor, int position, Color userColor, string avatarUrl, string userName, double userTime, double timeDiff)
        {
            BackgroundColor = backgroundColor;
            // The absolute value is followed by '.' for a positive position and '+' otherwise: 3
            // gives "3.", while -2 gives "2+" and 0 gives "0+".
            positionLabel.Text = $"{Mathf.Abs(position)}{(position > 0 ? '.' : '+')}";

            avatar.BorderColor = userColor;
            avatar.Url = avatarUrl;
            userNameLabel.Text = userName;

            userTimeLabel.Text = TimeFormatter.Format(userTime, TimeFormat.Style13);
            // The leader has no gap. The diff label is switched off for position 1 and back on
            // for every other position.
            if (position == 1)
            {
                userTimeDiffLabel.Active = false;
            }
            else
            {
                userTimeDiffLabel.Active = true;
                userTimeDiffLabel.Text = "+" + TimeFormatter.Format(timeDiff, TimeFormat.Style13);
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            positionLabel.Layout(0, 0.5f, 0, 0.5f, 0, 0, 0, 0);
            // Offset by the position label's width (55), so the avatar starts where the position
            // number ends.
            avatar.Layout(0, 0.5f, 0, 0.5f, positionLabel.Width, 0, 0, 0);
            // The fixed offset of 95 clears the 55-wide position label and the 28-wide avatar (83
            // in all), leaving a 12-pixel gap before the name.
            userNameLabel.Layout(0, 0.5f, 0, 0.5f, 95, 0, 0, 0);
            // Both time labels share the right-side anchors and a right offset of 10; the diff
            // label is pushed 25 down, which is the time label's height.
            userTimeLabel.Layout(1, 0, 1, 0, 0, 0, 10, 0);
            userTimeDiffLabel.Layout(1, 0, 1, 0, 0, 25, 10, 0);
        }
    }
}
