using System;
using Caliburn.Micro;
using Sydenor.Backend.Event;
using Sydenor.Backend.Login;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Dashboard.Event
{
    /// <summary>
    /// Drives the events dashboard: keeps the selected event and gives the server time and the
    /// signed-in user that its action button compares the event with.
    /// </summary>
    public class EventsDashboardViewController : ViewController
    {
        /// <summary>
        /// How long event lists stay fresh when AppConfig.AlwaysRefreshFromApi is set.
        /// </summary>
        public static readonly TimeSpan DebugSyncSpan = TimeSpan.FromMinutes(1);

        private EventManager eventManager;
        private ILoginManager loginManager;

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
        }

        public void SelectedEventChanged(EventData selectedEvent)
        {
            SelectedEvent = selectedEvent;
        }
    }
}
