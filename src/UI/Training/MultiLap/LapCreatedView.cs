/*
 * A rounded summary panel shown for a lap. It holds an icon, an optional current/total lap
 * counter, the last lap's moving time and, when present, the best lap time in yellow. Initialize
 * creates every label once and trims the fixed captions. Set picks the panel height, fills or
 * hides the counter and best-lap rows by toggling their Active flags, and requests a relayout.
 * LayoutChildren then reads those same Active flags to choose between two arrangements, so the
 * visibility decided in Set drives the layout.
 */
using Sydenor.Backend.Training;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Training.MultiLap
{
    public class LapCreatedView : UIView
    {
        private const string IconMultilap = "Images/Icons/icon-multilap";

        private UIImage multilapIcon;
        private UILabel currentLapLabel;
        private UILabel totalLapsLabel;
        private UILabel lastLapLabel;
        private UILabel bestLapLabel;
        private UILabel lastLapValueLabel;
        private UILabel bestLapValueLabel;

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Black80;
            SetCornerRadius(16f);

            multilapIcon = UIRect.Create<UIImage>(transform, "multilapIcon");
            multilapIcon.Sprite = Resources.Load<Sprite>(IconMultilap);
            multilapIcon.Size = new Vector2(64f, 64f);
            multilapIcon.Color = Colors.White;

            currentLapLabel = LabelFactory.Create(transform, Fonts.Size54, Fonts.WorkSansBlack);
            currentLapLabel.name = "currentLapLabel";

            totalLapsLabel = LabelFactory.Create(transform, Fonts.Size40, Fonts.WorkSansBold);
            totalLapsLabel.name = "totalLapsLabel";

            lastLapLabel = LabelFactory.Create(transform, Fonts.Size19, Fonts.WorkSansBold);
            lastLapLabel.name = "lastLapLabel";
            lastLapLabel.Text = I18n.Training.Get("lastLapLabel").ToUpper();
            lastLapLabel.Color = Colors.White60;
            // The caption text never changes after this point, so it is trimmed once here rather
            // than in Set.
            lastLapLabel.TrimSize();

            lastLapValueLabel = LabelFactory.Create(transform, Fonts.Size56, Fonts.DriveMonoExtraBold);
            lastLapValueLabel.name = "lastLapValueLabel";
            lastLapValueLabel.Color = Colors.White;

            bestLapLabel = LabelFactory.Create(transform, Fonts.Size19, Fonts.WorkSansBold);
            bestLapLabel.name = "bestLapLabel";
            bestLapLabel.Color = Colors.White60;
            bestLapLabel.Text = I18n.Training.Get("bestLapLabel").ToUpper();
            bestLapLabel.TrimSize();

            bestLapValueLabel = LabelFactory.Create(transform, Fonts.Size40, Fonts.DriveMonoExtraBold);
            bestLapValueLabel.name = "bestLapValueLabel";
            bestLapValueLabel.Color = Colors.Yellow;
        }

        public void Set(Lap lastLap, Lap bestLap, int currentLap, int totalLaps)
        {
            // Without a best lap the panel is 400x244. With one it is 400x336, and the extra 92
            // units hold the best-lap caption and value placed at y 241 and 274 in LayoutChildren.
            Size = new Vector2(400, bestLap == null ? 244 : 336);
            // On the final lap (currentLap equal to totalLaps) the counter labels are deactivated,
            // so LayoutChildren centres the icon alone.
            if (currentLap == totalLaps)
            {
                currentLapLabel.Active = false;
                totalLapsLabel.Active = false;
            }
            else
            {
                currentLapLabel.Text = currentLap.ToString();
                totalLapsLabel.Text = string.Format("/{0}", totalLaps);
                // Both labels are trimmed so LayoutChildren can chain totalLapsLabel from
                // currentLapLabel's Right edge.
                currentLapLabel.TrimSize();
                totalLapsLabel.TrimSize();
            }

            if (bestLap == null)
            {
                bestLapLabel.Active = false;
                bestLapValueLabel.Active = false;
            }
            else
            {
                // The labels are explicitly reactivated because an earlier call with a null best
                // lap may have hidden them.
                bestLapLabel.Active = true;
                bestLapValueLabel.Active = true;
                bestLapValueLabel.Text = TimeFormatter.Format(bestLap.MovingTime, TimeFormat.Style3);
                bestLapValueLabel.TrimSize();
            }

            // lastLap is required: its MovingTime is read here with no null check.
            lastLapValueLabel.Text = TimeFormatter.Format(lastLap.MovingTime, TimeFormat.Style3);
            lastLapValueLabel.TrimSize();

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The branch depends on the Active flags left by Set. With the counter, the icon sits
            // at offset 110 and both numbers are vertically centred on it to its right. Without
            // the counter, the icon is centred horizontally instead.
            if (currentLapLabel.Active && totalLapsLabel.Active)
            {
                multilapIcon.Layout(0f, 0f, 0f, 0f, 110f, 32f, 0f, 0f);
                currentLapLabel.CenterY = multilapIcon.CenterY;
                currentLapLabel.Left = multilapIcon.Right + 24;
                totalLapsLabel.CenterY = multilapIcon.CenterY;
                totalLapsLabel.Left = currentLapLabel.Right + 1;
            }
            else
            {
                multilapIcon.Layout(0.5f, 0f, 0.5f, 0f, 0f, 32f, 0f, 0f);
            }
            
            // This replaces the width TrimSize gave in Initialize with the full panel width before
            // the label is centred.
            lastLapLabel.Width = Width;
            lastLapLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, 133f, 0f, 0f);
            lastLapValueLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, 171f, 0f, 0f);

            // The best-lap rows are only positioned when Set left them active. Their y offsets fit
            // only inside the taller 336 panel.
            if (bestLapLabel.Active && bestLapValueLabel.Active)
            {
                bestLapLabel.Width = Width;
                bestLapLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, 241f, 0f, 0f);
                bestLapValueLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, 274f, 0f, 0f);
            }
        }
    }
}
