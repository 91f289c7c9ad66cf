/*
 * Fetches one event's start list when the screen starts and hands the riders to the
 * StartListScreenBase component on the same object. Awake resolves the EventManager and that
 * screen component, and Start then runs the asynchronous load, so Id and EventType must be set
 * before Start. Group rides and online races come from different API calls, and only the online
 * race call also takes the selected sport profile.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Caliburn.Micro;
using Sydenor.Backend.Event;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Dashboard.Event
{
    /// <summary>
    /// Loads the event given by Id and EventType (both set before the screen starts) and shows its
    /// riders; a failed download shows an error message and leaves the list empty.
    /// </summary>
    public class StartListScreenController : BaseScreenController
    {
        private EventManager eventManager;
        private StartListScreenBase screen;

        public int Id { get; set; }

        public EventType EventType { get; set; }

        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("start_list");
            eventManager = IoC.Get<EventManager>();
            screen = GetComponent<StartListScreenBase>();
        }

        protected override void Start()
        {
            base.Start();
            LoadRacers();
        }

        /// <summary>
        /// Runs as async void from Start, so every failure has to be caught inside this method
        /// because no caller sees it.
        /// </summary>
        private async void LoadRacers()
        {
            try
            {
                EventData eventData = EventType == EventType.GroupRide
                    ? await eventManager.GetGroupRideDetailFromApi(Id, CancellationToken.None)
                    : await eventManager.GetOnlineRaceDetailFromApi(Id, SelectedSportProfile, CancellationToken.None);
                // The screen may be destroyed while the request is pending, and the result is then
                // dropped.
                if (IsDestroyed)
                {
                    return;
                }
                // A null event or a null rider list is shown as an empty list.
                screen.SetRacers(eventData?.Racers ?? new List<EventRiderData>());
            }
            catch (Exception e)
            {
                log.Warn(e, $"Start list of event {Id} could not be loaded");
                // The warning is always logged, but the error message is shown only while the
                // screen still exists.
                if (!IsDestroyed)
                {
                    FlashMessageFactory.CreateError(I18n.Dashboard.Get("onlineRaceDataDownloadFailedErrorMessage")).Show();
                }
            }
        }
    }
}
