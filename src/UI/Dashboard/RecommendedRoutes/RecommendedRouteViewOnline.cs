/*
 * An online recommendation card that adds a live riders count and a caption to the base route
 * card. The count sits on the left and the caption is centred under it.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.RecommendedRoutes
{
    public class RecommendedRouteViewOnline : RecommendedRouteViewBase
    {
        private UILabel liveRidersValueLabel = null;
        private UILabel liveRidersLabel = null;
        
        protected override void Initialize()
        {
            base.Initialize();
            
            liveRidersValueLabel = LabelFactory.Create( transform, 36, FontTypeFace.Proportional );
            liveRidersValueLabel.name = "liveRidersValueLabel";
            liveRidersValueLabel.Size = new Vector2( 80, 40 );
            liveRidersValueLabel.Color = Colors.White;
            // Auto sizing with a 36 maximum lets long counts shrink to fit the 80 wide box instead
            // of overflowing.
            liveRidersValueLabel.EnableAutoSizing = true;
            liveRidersValueLabel.FontSizeMax = 36;
            liveRidersValueLabel.Alignment = TextAnchor.MiddleCenter;

            liveRidersLabel = LabelFactory.Create( transform, 19, FontTypeFace.Proportional );
            liveRidersLabel.name = "liveRidersLabel";
            liveRidersLabel.Size = new Vector2( 100, 20 );
            liveRidersLabel.Color = Colors.LightGray;
            liveRidersLabel.Alignment = TextAnchor.MiddleCenter;
            liveRidersLabel.Text = I18n.Dashboard.Get("recommendedRouteLiveRidersLabel");
        }

        /// <summary>
        /// Only the text changes; the label keeps its fixed 80 by 40 size, so no layout is
        /// requested.
        /// </summary>
        public void SetLiveRiders( int liveRiders )
        {
            liveRidersValueLabel.Text = $"{liveRiders}";
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            liveRidersValueLabel.Layout( 0, 0.5f, 0, 0.5f, 59, 0, 0, 30 );
            // The caption takes its position from the value label, so it must be placed after that
            // label.
            liveRidersLabel.CenterX = liveRidersValueLabel.CenterX;
            liveRidersLabel.Top = liveRidersValueLabel.Bottom + 10;
        }
    }
}
