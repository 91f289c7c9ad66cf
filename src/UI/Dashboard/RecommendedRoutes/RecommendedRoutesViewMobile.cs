/*
 * Mobile recommended routes: a HorizontalLayoutGroup with 40 spacing lines the cards up in a row,
 * and a ContentSizeFitter sizes this view to that row. Each update destroys every child and
 * recreates the cards at 447 by 249. RefreshView finds the existing cards among the children and
 * updates their progress.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.Recommendation;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.RecommendedRoutes
{
    public class RecommendedRoutesViewMobile : RecommendedRoutesViewBase
    {
        protected override void Initialize()
        {
            base.Initialize();

            var layout = AddComponent<HorizontalLayoutGroup>();
            layout.spacing = 40;
            // The group neither sizes nor stretches its children, so the fixed 447 by 249 card
            // size set below is kept.
            layout.childControlWidth = false;
            layout.childControlHeight = false;
            layout.childForceExpandWidth = false;
            layout.childForceExpandHeight = false;

            var sizeFitter = AddComponent<ContentSizeFitter>();
            sizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize; 
            sizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        }

        public override void SetRecommendedRoutes( List<RouteRecommendationData> routes )
        {
            ClearAndAddRecommendedRoutes( routes );
        }

        private void ClearAndAddRecommendedRoutes( List<RouteRecommendationData> routes )
        {
            // Unity's Destroy takes effect at the end of the frame, so the old cards are still
            // children while the new ones are added, and a RefreshView in the same frame would
            // also reach them.
            foreach( Transform child in transform )
                Destroy( child.gameObject );
                                
            foreach( var recommendation in routes )
            {
                var recommendedView = CreateAndSetRecommendedRouteView( recommendation );

                if( recommendedView == null )
                    continue;

                // Parenting under this transform is what puts the card into the horizontal layout
                // row.
                recommendedView.Parent = transform;
                
                recommendedView.Size = new Vector2( 447, 249 );
                recommendedView.SetCornerRadius( 16 );
            }
            
            NeedsLayoutChildren = true;
            DataChanged?.Invoke();
        }

        public override void RefreshView()
        {
            var recommendedRouteViews = GetComponentsInChildren<RecommendedRouteViewBase>();

            foreach( var recommendedRouteView in recommendedRouteViews )
            {
                recommendedRouteView.RefreshProgress( Controller.GetRouteProgress( recommendedRouteView.RouteId ) );
            }
        }
    }
}
