/*
 * A compact blue badge that shows a lap counter: an icon, a localized caption, the current lap
 * number and "/total". Initialize builds the children once with fixed sizes. Set fills in the
 * numbers, widens the badge for laps of two or more digits and asks for a relayout. LayoutChildren
 * places the icon and caption at fixed offsets and then chains the two number labels to the right
 * of the caption. Set writes to labels that Initialize creates, so it must run after Initialize.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.MultiLap
{
    public class CurrentLapIndicatorView : UIView
    {
        private const string iconMultilap = "Images/Icons/icon-multilap";

        private UIImage multilapIcon;
        private UILabel lapsLabel;
        private UILabel currentLapLabel;
        private UILabel totalLapsLabel;

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(131, 33);
            // Only the last component is non-zero, so only one corner is rounded, with radius 16.
            CornerRadius = new Vector4(0, 0, 0, 16);
            BackgroundColor = Colors.Blue;

            multilapIcon = UIRect.Create<UIImage>(transform, "multilapIcon");
            multilapIcon.Sprite = Resources.Load<Sprite>(iconMultilap);
            multilapIcon.Size = new Vector2(24, 24);
            multilapIcon.Color = Colors.White;

            lapsLabel = LabelFactory.Create(transform, Fonts.Size14, Fonts.WorkSansBold);
            lapsLabel.name = "lapsLabel";
            lapsLabel.Size = new Vector2(33, 18);
            // The caption is the localized "lapLabel" text in upper case with a colon appended.
            lapsLabel.Text = I18n.Training.Get("lapLabel").ToUpper() + ":";

            currentLapLabel = LabelFactory.Create(transform, Fonts.Size18, Fonts.DriveMonoExtraBold);
            // Auto-sizing is capped at size 18, so a number too wide for the label shrinks rather
            // than growing past the design size.
            currentLapLabel.EnableAutoSizing = true;
            currentLapLabel.FontSizeMax = Fonts.Size18;
            currentLapLabel.name = "currentLapLabel";

            totalLapsLabel = LabelFactory.Create(transform, Fonts.Size14, Fonts.DriveMonoExtraBold);
            totalLapsLabel.EnableAutoSizing = true;
            totalLapsLabel.FontSizeMax = Fonts.Size14;
            totalLapsLabel.name = "totalLapsLabel";
            // The total label keeps this fixed size, while the current-lap label is sized by
            // TrimSize in Set.
            totalLapsLabel.Size = new Vector2(27, 15);
            totalLapsLabel.Alignment = TextAnchor.MiddleLeft;
        }

        public void Set(int currentLap, int totalLaps)
        {
            currentLapLabel.Text = currentLap.ToString();
            totalLapsLabel.Text = string.Format("/{0}", totalLaps);

            // Trimming fits the label to its new text, so LayoutChildren can hang totalLapsLabel
            // off its Right edge.
            currentLapLabel.TrimSize();

            // Lap 9 gives a width of 131 and lap 12 gives 141, which leaves 10 more units for the
            // second digit. Any lap of 10 or more uses 141.
            Width = currentLap < 10 ? 131 : 141;

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            multilapIcon.Layout(0f, 0.5f, 0f, 0.5f, 16f, 0f, 0f, 0f);
            lapsLabel.Layout(0f, 0.5f, 0f, 0.5f, 43f, 0f, 0f, 0f);

            currentLapLabel.Left = lapsLabel.Right + 5f;

            // The total label is aligned first, and the current-lap label is then centred on it,
            // so this order matters.
            totalLapsLabel.Bottom = lapsLabel.Bottom;
            totalLapsLabel.Left = currentLapLabel.Right + 1f;
            currentLapLabel.CenterY = totalLapsLabel.CenterY;
        }
    }
}
