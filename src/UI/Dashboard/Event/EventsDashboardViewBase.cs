using System.Collections.Generic;
using Sydenor.Backend.Event;
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event
{
    /// <summary>
    /// Events dashboard: a page per event list (the user's, the running and the upcoming events),
    /// the detail of the selected event and its action button. Subclasses choose the platform's
    /// detail view and place the children.
    /// </summary>
    public abstract class EventsDashboardViewBase : UIView
    {
        public static readonly EventsListFilter[] ListFilters = { EventsListFilter.My, EventsListFilter.Current, EventsListFilter.Upcoming };

        protected readonly Dictionary<EventsListFilter, List<EventData>> events = new Dictionary<EventsListFilter, List<EventData>>();
        protected readonly Dictionary<EventsListFilter, OnlineRacesListView> lists = new Dictionary<EventsListFilter, OnlineRacesListView>();

        public EventsDashboardViewController Controller { get; private set; }
        public EventDetailViewBase EventDetailView { get; private set; }
        public EventDashboardActionButton ActionButton { get; private set; }
        public UIPageView ListsPageView { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            // Added in Awake so the controller finds this view and subclasses can use it in
            // Initialize.
            Controller = AddComponent<EventsDashboardViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            EventDetailView = CreateEventDetailView();
            EventDetailView.name = nameof(EventDetailView);
            EventDetailView.Active = false;
            EventDetailView.WatchButton.OnClick.AddListener(Controller.WatchSelectedEvent);

            ActionButton = Create<EventDashboardActionButton>(transform, nameof(ActionButton));
            ActionButton.Size = new Vector2(225f, 66f);
            ActionButton.DashboardController = Controller;
            ActionButton.ButtonStateChanged = () => NeedsLayoutChildren = true;
            ActionButton.OnClick.AddListener(Controller.RegisterOrLaunchSelectedEvent);
            ActionButton.Active = false;

            ListsPageView = Create<UIPageView>(transform, nameof(ListsPageView));
            ListsPageView.Horizontal = true;
            foreach (EventsListFilter filter in ListFilters)
            {
                OnlineRacesListView list = Create<OnlineRacesListView>(transform, "OnlineRacesListView" + filter);
                list.Filter = filter;
                list.EventSelected = Controller.SelectedEventChanged;
                lists[filter] = list;
                events[filter] = new List<EventData>();
                ListsPageView.AddPage(list);
            }
        }

        protected abstract EventDetailViewBase CreateEventDetailView();

        /// <summary>
        /// Shows a freshly loaded list.
        /// </summary>
        public void SetEvents(EventsListFilter filter, List<EventData> newEvents)
        {
            events[filter] = newEvents ?? new List<EventData>();
            lists[filter].SetEvents(FilterEvents(events[filter]));
        }

        public IEnumerable<EventData> AllEvents()
        {
            foreach (List<EventData> list in events.Values)
            {
                foreach (EventData eventData in list)
                {
                    yield return eventData;
                }
            }
        }

        /// <summary>
        /// The list as shown; subclasses with a filter sort or narrow it.
        /// </summary>
        protected virtual List<EventData> FilterEvents(List<EventData> list)
        {
            return list;
        }

        /// <summary>
        /// Shows the selected event in the detail view and the action button; null hides both.
        /// </summary>
        public virtual void ShowEvent(EventData eventData)
        {
            EventDetailView.Active = eventData != null;
            ActionButton.Active = eventData != null;
            if (eventData != null)
            {
                EventDetailView.EventId = eventData.Id;
                EventDetailView.Set(eventData.Name, eventData.Type, eventData.OwnerName, eventData.StartTimeUtc, eventData.RacerIds.Count,
                    eventData.PasswordRequired, eventData.SmartTrainersOnly, eventData.Status == EventStatus.Running);
            }
            NeedsLayoutChildren = true;
        }
    }
}
