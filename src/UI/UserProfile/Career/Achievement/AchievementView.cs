/*
 * Draws a list card for one career achievement on top of AchievementViewBase, adding a progress
 * bar. Set chooses between a completed look (surface fill, no card border, unlock date) and an
 * in-progress look (black fill, thin border, progress bar). LayoutChildren lets the base place the
 * logo and name, then pins the bottom row 24 units from the card edges.
 */
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Achievements;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
    public class AchievementView : AchievementViewBase<CareerAchievementData>
    {
        private UIProgressBar progressBar;

        protected override void Initialize()
        {
			base.Initialize();
			
            progressBar = UIRect.Create<UIProgressBar>(transform);
            progressBar.Size = new Vector2(85, 8);
            progressBar.SetCornerRadius(4f);
            progressBar.FillView.SetCornerRadius(4f);
            progressBar.BackgroundColor = Colors.Workouts.White24;
            progressBar.FillView.BackgroundColor = Colors.Workouts.Jonquil;
        }

        public override void Set(CareerAchievementData data)
        {
            nameLabel.Text = data.Title;
            logo.Url = data.Badge.Url;
            pointsView.Hidden = false;
            pointsView.SetPoints(data.SydenorPointsReward);
            
            if (data.IsCompleted())
            {
                foreground.BackgroundColor = Colors.Workouts.Surface;
                
                // This border belongs to the card itself. It is separate from the foreground
                // border that the base class turns on for hover.
                BorderWidth = 0f;
                
                endDateLabel.Hidden = false;
                endDateLabel.Text = CareerHelper.FormatDate(data.UnlockedAt);

                progressBar.Hidden = true;
            }
            else
            {
                foreground.BackgroundColor = Colors.Workouts.Black;
                
                BorderWidth = 1f;
                BorderColor = Colors.Workouts.White24;
                
                progressBar.Hidden = false;
                // The bar takes its fraction from the data's GetProgress, cast to float.
                progressBar.Value = (float)data.GetProgress();

                endDateLabel.Hidden = true;
            }
            
            // Relayout is needed because the date and the progress bar swap visibility.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (!endDateLabel.Hidden)
            {
                endDateLabel.TrimSize();
                endDateLabel.Bottom = Height - 24f;
                endDateLabel.Right = Width - 24f;
            }

            if (!pointsView.Hidden)
            {
                pointsView.TrimSize();
                pointsView.Bottom = Height - 24f;
                pointsView.Left = 24f;
            }

            if (!progressBar.Hidden)
            {
                // The bar is centred on the points view's row. This works because Set always shows
                // the points view and it is positioned just above in this pass.
                progressBar.CenterY = pointsView.CenterY;
                progressBar.Right = Width - 24f;
            }  
        }
    }
}
