/*
 * Places a points display where the text card puts its value, below the base title.
 */
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile.Info
{
    /// <summary>
    /// Card that shows a points value through SydenorPointsView instead of a text label.
    /// </summary>
    public class SydenorPointsInfoView : BaseInfoView {
        private SydenorPointsView sydenorPointsView;
        
        protected override void Initialize() {
            base.Initialize();
            
            sydenorPointsView = UIRect.Create<SydenorPointsView>(transform);
        }

        public void SetSydenorPoints(int points)
        {
            sydenorPointsView.SetPoints(points);
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            // The points view keeps its trimmed width and is centered vertically the same way as
            // LabelInfoView's value.
            sydenorPointsView.TrimSize();
            sydenorPointsView.Left = HorizontalInset;
            sydenorPointsView.CenterY = (titleLabel.Bottom + Height - VerticalInset / 2) / 2;
        }
    }
}
