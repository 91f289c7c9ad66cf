/*
 * Controller behind a route dashboard view that chooses and shows the current route and reacts to
 * route selection and route detail refresh messages. On Start it loads the saved route for the
 * selected sport, falling back to that sport's default route, unless the detail controller is the
 * trial variant. SetRoute shows full route detail when the route manager has it and basic route
 * info otherwise. Each new selection cancels the pending token and chains after the existing
 * handler task. The handler may download route detail, saves the choice in user settings, then
 * calls SetRoute.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Extensions;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.FlashMessage;
using UnityEngine;
using I18n = Sydenor.I18n;

namespace Sydenor.UI.Dashboard
{
    public class RouteDashboardViewController : ViewController, IHandle<RouteSelectedMessage>, IHandle<RouteDetailRefreshedMessage>
    {
        public RouteDashboardViewBase View { get; private set; }
        
        public int LastChallengeScrolledPage { get; set; }
        
        public RouteDetailViewControllerBase RouteDetailController { get; set; }
        
        /// <summary>
        /// Reads the flag through the view's challenges controller.
        /// </summary>
        public bool ChallengeDataLoaded => View.ChallengesView.Controller.ChallengesRefreshed;

        public SportProfile CurrentSportProfile => userManager.GetSettings().SelectedSportProfile;

        public bool HasTrial => (userManager?.GetUser()?.Subscription).HasTrial();
        
        public const int TrainingModeIndex = 0;
        public const int RaceModeIndex = 1;

        private RouteManager routeManager;
        private IUserManager userManager;
        private VirtualPartnerManager virtualPartnerManager;
        private ICancellationManager cancellationManager;
        /// <summary>
        /// The latest selection-handling task. New selections are started directly or chained after
        /// it.
        /// </summary>
        private Task routeSelectionHandler;
        /// <summary>
        /// The key under which the cancellation manager keeps the token for selection handling.
        /// </summary>
        private const string RouteHandlerCancellationSourceId = "RouteDashboardViewController.route-handler";

        /// <summary>
        /// Id of the route last passed to SetRoute. Refresh messages for any other id are ignored.
        /// </summary>
        private int routeId;
        /// <summary>
        /// Invoked with every non-null route passed to SetRoute, before detail data is looked up.
        /// </summary>
        public Action<RouteInfoData> SetRouteAction;

        protected override void Awake()
        {
            base.Awake();

            routeManager = IoC.Get<RouteManager>();
            userManager = IoC.Get<IUserManager>();
            virtualPartnerManager = new VirtualPartnerManager(userManager);
            cancellationManager = IoC.Get<ICancellationManager>();
            View = GetComponent<RouteDashboardViewBase>();
        }

        protected override void Start()
        {
            base.Start();
            
            // With the trial detail controller, no saved route is loaded here.
            if (RouteDetailController is RouteDetailViewTrialController)
                return;
            
            var userSettings = userManager.GetSettings();
            // This local shadows the routeId field. The field is set later, inside SetRoute.
            var routeId = userSettings.GetSelectedRouteId(userSettings.SelectedSportProfile);
            // A zero or negative id means no route is saved for the sport.
            if (routeId <= 0)
                routeId = DefaultRoute.GetDefaultRouteId(userSettings.SelectedSportProfile);
            
            // Also falls back when the route manager does not know the saved id.
            var routeInfo = routeManager.GetRouteInfo(routeId) ?? DefaultRoute.GetDefaultRouteInfo(userSettings.SelectedSportProfile);
            SetRoute(routeInfo);
        }

        public void SetRoute(RouteInfoData routeInfo)
        {
            if (routeInfo == null) return;
            
            // Stored first, so a RouteDetailRefreshedMessage for this route matches from now on.
            this.routeId = routeInfo.Id;
            SetRouteAction?.Invoke(routeInfo);

            RouteDetailData routeDetail = routeManager.GetRouteDetail(routeId);
            
            // Without cached detail, only basic info is shown. A later refresh message for the
            // same id can supply the full detail.
            if (routeDetail == null)
            {
                SetRouteInfo(routeInfo);
                return;
            }
            
            SetRouteDetail(routeDetail);
        }
        
        private void SetRouteInfo(RouteInfoData routeInfo)
        {
            RouteDetailController.SetInfoData(routeInfo, userManager.GetUser().UnitSystem);
        }

        private void SetRouteDetail(RouteDetailData routeDetail)
        {
            RouteDetailController.SetDetailData(routeDetail, userManager.GetUser().UnitSystem);

            if (routeDetail == null)
                return;

            // An inconsistent route is still shown, but the user sees a 6-second flash message and
            // the id is logged.
            if (!routeDetail.CheckRouteConsistency())
            {
                ShowRouteErrorFlashMessage();
                log.Warn($"Wrong route length, route.id = {routeDetail.RouteInfo.Id}");
            }
        }

        private void TryDisplayTrialCustomRoute(RouteInfoData routeInfo)
        {
            if (RouteDetailController is RouteDetailViewTrialController trialController)
                trialController.SetTrialCustomRoute(routeInfo);
        }

        private static void ShowRouteErrorFlashMessage()
        {
            FlashMessageFactory.Create(I18n.Dashboard.Get("routeWrongDataError"), FlashMessageType.Info, FlashMessageLocation.Bottom, 6f).Show();
        }

        private async Task<int> GetLiveRidersCount()
        {
            return await routeManager.GetLiveRidersCount(routeId);
        }
        
        
        void IHandle<RouteSelectedMessage>.Handle (RouteSelectedMessage message)
        {
            // Handles only selections made in the dashboard route context.
            if (IsDestroyed || message.Context != RouteSelectionContext.DashboardRoute) 
                return;
            
            // Starts at once when no handler exists or the last one ran to completion.
            if (routeSelectionHandler == null || routeSelectionHandler.Status == TaskStatus.RanToCompletion)
            {
                routeSelectionHandler = HandleSelectedRouteAsync(message.RouteId, message.Sport,
                    cancellationManager.GetCustomChildUserOperationToken(RouteHandlerCancellationSourceId));
                return;
            } 
                
            // In every other case the current token is cancelled, and the new handling is chained
            // after the existing task. Its token is fetched when the continuation runs, after this
            // cancel call.
            cancellationManager.CancelCustomChildUserToken(RouteHandlerCancellationSourceId, true);
            routeSelectionHandler = routeSelectionHandler.ContinueWith(_ => HandleSelectedRouteAsync(message.RouteId, message.Sport, 
                    cancellationManager.GetCustomChildUserOperationToken(RouteHandlerCancellationSourceId)),
                TaskContinuationOptions.ExecuteSynchronously);
        }
        
        private async Task HandleSelectedRouteAsync(int newRouteId, SportProfile sport, CancellationToken ct)
        {
            // Returns before the try block, so an already cancelled handler also skips the UI
            // reset in finally.
            if (ct.IsCancellationRequested)
                return;
            
            try
            {
                log.Info($"[Thread: {Thread.CurrentThread.ManagedThreadId}] - Handle selected route {newRouteId} - start");

                var routeInfo = routeManager.GetRouteInfo(newRouteId);
                // For an unknown route, the handler shows a waiting indicator and disables the
                // start and watch buttons while fresh detail downloads. The finally block restores
                // them.
                if (routeInfo == null)
                {
                    View.SetRouteDetailWaitingIndicator(true);
                    View.StartButton.Interactable = false;
                    if (View.RouteDetailView.WatchButton != null)
                        View.RouteDetailView.WatchButton.Interactable = false;
                    // The download uses CancellationToken.None, so cancellation is checked only
                    // after it returns.
                    var routeDetail = await routeManager.GetFreshRouteDetailAsync(newRouteId, CancellationToken.None);
                    // If the view was destroyed during the await, the handler returns without
                    // saving or setting the route.
                    if (IsDestroyed)
                        return;
                    
                    if (routeDetail != null)
                    {
                        routeInfo = routeDetail.RouteInfo;
                    }
                    else
                    {
                        log.Warn($"[Thread: {Thread.CurrentThread.ManagedThreadId}] - Route info for selected route {newRouteId} not downloaded properly.");
                    } 
                }

                ct.ThrowIfCancellationRequested();
                
                if (routeInfo == null)
                    return;
                                
                // The callback returns false when this route and sport are already selected, such
                // as when the current route is picked again. Otherwise it updates both values and
                // returns true.
                userManager.SaveIf(s => {
                    if (newRouteId == s.GetSelectedRouteId(sport) && sport == s.SelectedSportProfile)
                        return false;
                    s.SelectedSportProfile = sport;
                    s.SetSelectedRouteId(newRouteId, sport);
                    return true;
                });
                
                ct.ThrowIfCancellationRequested();

                // Trial detail views receive the route as a custom trial route before the common
                // SetRoute path runs.
                TryDisplayTrialCustomRoute(routeInfo);
                SetRoute(routeInfo);
            }
            catch (OperationCanceledException e)
            {
                // Cancellation from the token checks ends here and is logged at info level rather
                // than as an error.
                log.Info(e, $"Route {newRouteId} selection handling canceled.");
            }
            catch (Exception e)
            {
                log.Error(e, $"Route {newRouteId} selection handling failed. E: {e.Message}");
            }
            finally
            {
                // Runs after success, cancellation and failure alike, so the indicator and buttons
                // return to their normal state.
                View.SetRouteDetailWaitingIndicator(false);
                View.StartButton.Interactable = true;
                if (View.RouteDetailView.WatchButton != null)
                    View.RouteDetailView.WatchButton.Interactable = true;
            }
        }

        void IHandle<RouteDetailRefreshedMessage>.Handle (RouteDetailRefreshedMessage message)
        {
            if (IsDestroyed)
                return;
            
            // Ignores refreshes for any route other than the one last passed to SetRoute.
            if (message.RouteId != routeId)
                return;

            SetRouteDetail(message.RouteDetail);
        }
    }
}
