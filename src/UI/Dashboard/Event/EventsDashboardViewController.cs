using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Api;
using Sydenor.Backend.Event;
using Sydenor.Backend.Login;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.User;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Dashboard.Event
{
    /// <summary>
    /// Drives the events dashboard: loads its event lists, keeps the selected event and gives the
    /// server time and the signed-in user that its action button compares the event with.
    /// </summary>
    public class EventsDashboardViewController : ViewController
    {
        /// <summary>
        /// How long event lists stay fresh when AppConfig.AlwaysRefreshFromApi is set.
        /// </summary>
        public static readonly TimeSpan DebugSyncSpan = TimeSpan.FromMinutes(1);

        /// <summary>
        /// A planned event can be entered from this many seconds before its start on, as the
        /// action button shows it; before that it is registered for.
        /// </summary>
        private const double EnterGapSeconds = 60;

        private EventManager eventManager;
        private ILoginManager loginManager;
        private RouteManager routeManager;
        private IUserManager userManager;
        private EventsDashboardViewBase view;

        /// <summary>
        /// The dashboard this view belongs to; set by the dashboard screen right after creating
        /// the view.
        /// </summary>
        public DashboardScreenController DashboardController { get; set; }

        /// <summary>
        /// Null until an event is selected.
        /// </summary>
        public EventData SelectedEvent { get; private set; }

        /// <summary>
        /// Throws RaceTimeNotSynchronizedException while the server time is not synchronized.
        /// </summary>
        public DateTime ServerTimeUtc => eventManager.ServerTimeUtc;

        public int LoggedUserId => loginManager.LoggedUserId;

        protected override void Awake()
        {
            base.Awake();
            eventManager = IoC.Get<EventManager>();
            loginManager = IoC.Get<ILoginManager>();
            routeManager = IoC.Get<RouteManager>();
            userManager = IoC.Get<IUserManager>();
            view = GetComponent<EventsDashboardViewBase>();
        }

        protected override void Start()
        {
            base.Start();
            SynchronizeTimeOrLoad();
        }

        public void SelectedEventChanged(EventData selectedEvent)
        {
            SelectedEvent = selectedEvent;
            if (view != null)
            {
                view.ShowEvent(selectedEvent);
            }
        }

        /// <summary>
        /// Synchronizes the server time when it is not synchronized, then reloads the event lists.
        /// Failures are logged; the lists keep their previous content.
        /// </summary>
        public async void SynchronizeTimeOrLoad()
        {
            try
            {
                await SyncTimeIfNeeded();
                await LoadEvents();
            }
            catch (Exception e)
            {
                log.Warn(e, "Events dashboard refresh has failed");
            }
        }

        private async Task SyncTimeIfNeeded()
        {
            if (!eventManager.ServerTimeSynchronized)
            {
                await eventManager.SynchronizeServerTimeAsync();
            }
        }

        private async Task LoadEvents()
        {
            foreach (EventsListFilter filter in EventsDashboardViewBase.ListFilters)
            {
                ApiEventFilter apiFilter = ApiOnlineRaceStatusHelper.CreateFilterFor(filter, DashboardController.SelectedSportProfile);
                var loaded = await eventManager.GetEventsFromApi(apiFilter, CancellationToken.None);
                // The view may be gone when the request returns.
                if (view.IsDestroyed())
                {
                    return;
                }
                view.SetEvents(filter, loaded);
            }

            // A reloaded list brings new data of the selected event; without a selection the first
            // event is selected.
            EventData selected = SelectedEvent == null
                ? view.AllEvents().FirstOrDefault()
                : view.AllEvents().FirstOrDefault(e => e.Id == SelectedEvent.Id) ?? SelectedEvent;
            SelectedEventChanged(selected);
        }

        /// <summary>
        /// Shows the route of an event in the given route detail; false when the route is unknown.
        /// </summary>
        public bool SetRouteDetail(RouteDetailViewControllerBase detailController, int routeId)
        {
            RouteInfoData routeInfo = routeManager.GetRouteInfo(routeId);
            if (detailController == null || routeInfo == null)
            {
                return false;
            }
            detailController.SetInfoData(routeInfo, userManager.GetUser().UnitSystem);
            return true;
        }

        /// <summary>
        /// Selects the event (from the lists, loaded again when they do not hold it, or from the
        /// race detail when not listed), registers the user when needed and enters it when it is
        /// about to start (e.g. from a deep link).
        /// </summary>
        public async void SelectRegisterLaunch(int eventId)
        {
            try
            {
                if (!view.AllEvents().Any(e => e.Id == eventId))
                {
                    // A newly created view has not loaded its lists yet.
                    await SyncTimeIfNeeded();
                    await LoadEvents();
                }
                EventData eventData = view.AllEvents().FirstOrDefault(e => e.Id == eventId)
                    ?? await eventManager.GetOnlineRaceDetailFromApi(eventId, DashboardController.SelectedSportProfile, CancellationToken.None);
                if (eventData == null)
                {
                    return;
                }
                SelectedEventChanged(eventData);
                await RegisterOrLaunch(eventData);
            }
            catch (Exception e)
            {
                log.Warn(e, $"Event {eventId} could not be selected");
            }
        }

        /// <summary>
        /// Action button: registers for the selected event or enters it.
        /// </summary>
        public async void RegisterOrLaunchSelectedEvent()
        {
            try
            {
                if (SelectedEvent != null)
                {
                    await RegisterOrLaunch(SelectedEvent);
                }
            }
            catch (Exception e)
            {
                log.Warn(e, "Selected event could not be registered or entered");
            }
        }

        /// <summary>
        /// Follows the detail's watch button, shown while the selected event runs.
        /// </summary>
        public async void WatchSelectedEvent()
        {
            try
            {
                if (SelectedEvent != null)
                {
                    await DashboardController.StartWatching(SelectedEvent);
                }
            }
            catch (Exception e)
            {
                log.Warn(e, "Selected event could not be watched");
            }
        }

        /// <summary>
        /// Follows the action button: a started event or one a minute or less away is entered, the
        /// user registered first when needed, as the dashboard's event card does; a planned one is
        /// registered for (asking for the password when it has one) or, when the user is
        /// registered, unregistered, if the app may register for it.
        /// </summary>
        private async Task RegisterOrLaunch(EventData eventData)
        {
            await SyncTimeIfNeeded();
            // One second is added as the action button does.
            double startGapSeconds = (eventData.StartTimeUtc - ServerTimeUtc).TotalSeconds + 1;
            bool enter = eventData.Status != EventStatus.Planned || startGapSeconds <= EnterGapSeconds;
            bool registered = eventData.IsUserRegistered(LoggedUserId);
            if (enter && (registered || !eventData.IsInAppRegistrationPossible()))
            {
                await DashboardController.CheckAndShowTrainingScreen(eventData);
                return;
            }

            if (!eventData.IsInAppRegistrationPossible())
            {
                return;
            }

            if (registered)
            {
                await eventManager.Unregister(eventData, CancellationToken.None);
                Reload(eventData);
                return;
            }

            if (eventData.PasswordRequired)
            {
                RacePasswordDialog dialog = DashboardController.ShowEventPasswordDialog();
                dialog.MainButtonClickAction = () => Register(eventData, dialog.Password, enter);
                return;
            }

            await Register(eventData, null, enter);
        }

        /// <summary>
        /// Registers the user, then shows the reloaded lists or enters the event.
        /// </summary>
        private async Task Register(EventData eventData, string password, bool enter)
        {
            try
            {
                await eventManager.Register(eventData, password, CancellationToken.None);
                Reload(eventData);
                if (enter)
                {
                    await DashboardController.CheckAndShowTrainingScreen(eventData);
                }
            }
            catch (ApiErrorException e)
            {
                // A wrong or empty password is shown as the dashboard's event card shows it.
                FlashMessageFactory.CreateError(e.Message).Show();
            }
            catch (Exception e)
            {
                log.Warn(e, $"Registration for event {eventData.Id} has failed");
            }
        }

        /// <summary>
        /// Shows the event as changed and reloads the lists, whose rows count its riders and whose
        /// first list holds the user's events.
        /// </summary>
        private void Reload(EventData eventData)
        {
            SelectedEventChanged(eventData);
            SynchronizeTimeOrLoad();
        }
    }
}
