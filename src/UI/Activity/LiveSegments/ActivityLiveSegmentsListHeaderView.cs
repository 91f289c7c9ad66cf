/*
 * Builds the column heading row of the live segments list, and each row view copies its label
 * positions from it. Set chooses the KOM or QOM heading by gender and, in limited mode, hides the
 * PR and best headings. LayoutChildren has two arrangements. The full one places the columns at
 * fixed left offsets. The limited one chains the remaining columns leftward from the right edge.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Activity.LiveSegments
{
    public class ActivityLiveSegmentsListHeaderView : UIRect
    {
        /// <summary>
        /// Heading for the best time column; QOM replaces it for any gender other than Male.
        /// </summary>
        private const string TextKom = "KOM";
        private const string TextQom = "QOM";
        private const string TextPr = "PR";

        /// <summary>
        /// Kept from Set so LayoutChildren can choose the arrangement.
        /// </summary>
        private bool limitedInfo;

        public UILabel NameLabel { get; private set; }
        public UILabel TimeLabel { get; private set; }

        public UILabel PrLabel { get; private set; }
        public UILabel BestLabel { get; private set; }

        public UILabel LengthLabel { get; private set; }
        public UILabel AscentLabel { get; private set; }
        public UILabel AverageGradeLabel { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            NameLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            NameLabel.name = nameof(NameLabel);
            NameLabel.Size = new Vector2(90f, 24f);
            NameLabel.Color = Colors.Workouts.Light;
            NameLabel.Alignment = TextAnchor.MiddleLeft;
            NameLabel.Text = I18n.Other.Get("liveSegmentName");

            TimeLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBlack);
            TimeLabel.name = nameof(TimeLabel);
            TimeLabel.Size = new Vector2(55f, 24f);
            TimeLabel.Color = Colors.Workouts.Light;
            TimeLabel.Alignment = TextAnchor.MiddleRight;
            TimeLabel.Text = I18n.Other.Get("liveSegmentTime");

            PrLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBlack);
            PrLabel.name = nameof(PrLabel);
            PrLabel.Size = new Vector2(25f, 24f);
            PrLabel.Color = Colors.Workouts.Light;
            PrLabel.Alignment = TextAnchor.MiddleRight;
            PrLabel.Text = TextPr;

            BestLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBlack);
            BestLabel.name = nameof(BestLabel);
            BestLabel.Size = new Vector2(38f, 24f);
            BestLabel.Color = Colors.Workouts.Light;
            BestLabel.Alignment = TextAnchor.MiddleRight;
            BestLabel.Text = TextKom;

            LengthLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            LengthLabel.name = nameof(LengthLabel);
            LengthLabel.Size = new Vector2(90f, 24f);
            LengthLabel.Color = Colors.Workouts.Light;
            LengthLabel.Alignment = TextAnchor.MiddleRight;
            LengthLabel.Text = I18n.Other.Get("liveSegmentLength");

            AscentLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            AscentLabel.name = nameof(AscentLabel);
            AscentLabel.Size = new Vector2(80f, 24f);
            AscentLabel.Color = Colors.Workouts.Light;
            AscentLabel.Alignment = TextAnchor.MiddleRight;
            AscentLabel.Text = I18n.Other.Get("liveSegmentAscent");

            AverageGradeLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            AverageGradeLabel.name = nameof(AverageGradeLabel);
            AverageGradeLabel.Size = new Vector2(90f, 24f);
            AverageGradeLabel.Color = Colors.Workouts.Light;
            AverageGradeLabel.Alignment = TextAnchor.MiddleRight;
            AverageGradeLabel.Text = I18n.Other.Get("liveSegmentAverageGrade");

            // With 24 high labels the header is 29 high.
            Height = NameLabel.Height + 5f;
        }

        public void Set(Backend.User.UserGender gender, bool limited)
        {
            limitedInfo = limited;
            BestLabel.Text = gender == Backend.User.UserGender.Male ? TextKom : TextQom;
            if (limitedInfo)
            {
                PrLabel.Hidden = true;
                BestLabel.Hidden = true;
            }

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (!limitedInfo)
            {
                // Full arrangement, traced: Time 320–375, PR 420–445, best 490–528, Length
                // 595–685, Ascent 695–775, Grade 795–885.
                NameLabel.Left = 60f;
                TimeLabel.Left = 320f;
                PrLabel.Left = TimeLabel.Right + 45f;
                BestLabel.Left = PrLabel.Right + 45f;
                LengthLabel.Left = 595f;
                AscentLabel.Left = LengthLabel.Right + 10f;
                AverageGradeLabel.Left = AscentLabel.Right + 20f;
            }
            else
            {
                // Limited arrangement for a width of 600: Grade ends at 585 and starts at 495,
                // Ascent spans 408–488, Length 308–398, and Time ends at 296. PR and best are
                // hidden, so they are left unplaced.
                NameLabel.Left = 15f;
                AverageGradeLabel.Right = Width - 15f;
                AscentLabel.Right = AverageGradeLabel.Left - 7f;
                LengthLabel.Right = AscentLabel.Left - 10f;
                TimeLabel.Right = LengthLabel.Left - 12f;
            }
        }
    }
}
