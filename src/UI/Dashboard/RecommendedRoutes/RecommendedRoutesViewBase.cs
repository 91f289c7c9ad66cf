/*
 * Base for recommended route lists. Awake adds a RecommendedRoutesViewController to the same
 * object; that controller later feeds the list through SetRecommendedRoutes.
 * CreateAndSetRecommendedRouteView turns one recommendation into a configured card, and the
 * desktop and mobile subclasses place those cards. Both subclasses raise DataChanged after
 * rebuilding.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Route.Recommendation;
using PeldaRia.UI;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Dashboard.RecommendedRoutes
{
    public abstract class RecommendedRoutesViewBase : UIView
    {
        public Action DataChanged;
        
        protected RecommendedRoutesViewController Controller { get; set; }

        protected override void Awake()
        {
            base.Awake();

            // Because the controller is on this same object, its Start finds this view with
            // GetComponent and pushes the first route list.
            Controller = AddComponent<RecommendedRoutesViewController>();
        }

        public abstract void SetRecommendedRoutes( List<RouteRecommendationData> routes );

        public abstract void RefreshView();

        protected RecommendedRouteViewBase CreateAndSetRecommendedRouteView( RouteRecommendationData recommendation )
        {
            RecommendedRouteViewBase recommendedRouteView;
            // Only Online and Challenge reasons produce a card; any other reason returns null, and
            // the callers skip it.
            switch ( recommendation.Reason )
            {
                case RecommendationType.Online:
                {
                    var onlineRouteView = Create<RecommendedRouteViewOnline>();

                    onlineRouteView.SetRecommendationReason(recommendation.Reason);
                    // A missing users count is shown as 0.
                    onlineRouteView.SetLiveRiders( recommendation.ReasonAttributes.UsersCount.GetValueOrDefault() );

                    recommendedRouteView = onlineRouteView;
                    break;
                }

                case RecommendationType.Challenge:
                {
                    var challengeRouteView = Create<RecommendedRouteViewChallenge>();

                    challengeRouteView.SetRecommendationReason( recommendation.Reason );
                    challengeRouteView.SetChallengeImageUrl( recommendation.ReasonAttributes.Challenge.ChallengeLogoUrl );

                    recommendedRouteView = challengeRouteView;
                    break;
                }

                default:
                    return null;
            }

            recommendedRouteView.SetRoute( recommendation.Route.Id, recommendation.Route.VideoScreen, recommendation.Route.Profile, Controller.GetRouteProgress( recommendation.Route.Id ),
                                           recommendation.Route.Name, recommendation.Route.CountryCode, recommendation.Route.Length, recommendation.Route.Upclimb, Controller.UnitSystem );

            // Clicks go to the controller, which publishes a RouteSelectedMessage for the clicked
            // route id.
            recommendedRouteView.RouteClickedAction = Controller.RouteSelected;
            
            return recommendedRouteView;
        }
    }
}
