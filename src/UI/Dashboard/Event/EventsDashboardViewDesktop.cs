/*
 * Lays out the desktop events dashboard as two columns inside the right half of its parent. It
 * adds a sort and search filter that reorders every event list, and it shows the chosen event's
 * route beside its detail. When the filter changes, each list is refilled from the base's stored
 * events for that list and then laid out again. ShowEvent turns on the route detail only when the
 * controller reports that it set that route.
 */
using System.Collections.Generic;
using Sydenor.Backend.Event;
using Sydenor.UI.Common.Route;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event
{
    /// <summary>
    /// Desktop events dashboard, on the right half of the dashboard content: the selected event's
    /// detail, its route and action button on the left, the title, filter, lists and the create
    /// button on the right.
    /// </summary>
    public class EventsDashboardViewDesktop : EventsDashboardViewBase
    {
        public UIButton TitleInvisibleButton { get; private set; }
        public EventsFilterView FilterView { get; private set; }
        public UIButton CreateEventButton { get; private set; }
        public RouteDetailViewBase RouteDetailView { get; private set; }

        private UILabel titleLabel;

        protected override void Initialize()
        {
            base.Initialize();

            titleLabel = LabelFactory.Create(transform, 25, Fonts.WorkSansBold);
            titleLabel.name = nameof(titleLabel);
            titleLabel.Text = I18n.Dashboard.Get("eventsTitle");
            titleLabel.Alignment = TextAnchor.MiddleLeft;

            // Gives the title row a focus target for keyboard and gamepad navigation.
            TitleInvisibleButton = ButtonFactory.CreateTransparent(titleLabel.transform);
            TitleInvisibleButton.name = nameof(TitleInvisibleButton);

            FilterView = Create<EventsFilterView>(transform, nameof(FilterView));
            // Any sort or search change rebuilds all the lists at once.
            FilterView.FilterChanged = ApplyFilter;

            CreateEventButton = ButtonFactory.CreateTransparent(transform, I18n.Dashboard.Get("eventCreateEventButton"));
            CreateEventButton.name = nameof(CreateEventButton);

            RouteDetailView = Create<RouteDetailViewDesktop>(transform, nameof(RouteDetailView));
            RouteDetailView.Size = new Vector2(447, 278);
            // Stays hidden until ShowEvent finds a route for the selected event.
            RouteDetailView.Active = false;
        }

        protected override EventDetailViewBase CreateEventDetailView()
        {
            return Create<EventDetailViewDesktop>(transform);
        }

        protected override List<EventData> FilterEvents(List<EventData> list)
        {
            // Replaces the base's filtering with the filter view's name search and sort order.
            return FilterView.Apply(list);
        }

        private void ApplyFilter()
        {
            foreach (EventsListFilter filter in ListFilters)
            {
                // Each list is refilled from the unfiltered events stored for it, so clearing the
                // search after narrowing it brings every event back.
                lists[filter].SetEvents(FilterEvents(events[filter]));
            }
            NeedsLayoutChildren = true;
        }

        public override void ShowEvent(EventData eventData)
        {
            base.ShowEvent(eventData);
            // A null event or a failed route lookup both leave the route detail hidden;
            // SetRouteDetail is never called for a null event.
            RouteDetailView.Active = eventData != null && Controller.SetRouteDetail(RouteDetailView.Controller, eventData.RouteId);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The view takes the right half of the dashboard's content, at full height.
            Size = new Vector2(ParentSize.x / 2f, ParentSize.y);
            Layout(1f, 0f, 1f, 0f);

            // Each column is half the view wide, with 23 units of margin on each side, so its
            // content is half - 46 wide. In a 960-wide view both columns are 434 wide, the left
            // one starting at 23 and the right one at 503.
            float half = Width / 2f;
            EventDetailView.Size = new Vector2(half - 46f, 160f);
            EventDetailView.Left = 23f;
            EventDetailView.Top = 100f;
            RouteDetailView.Left = 23f;
            // The route detail sits 12 units below the event detail, and the action button is
            // pinned 23 units above the bottom.
            RouteDetailView.Top = EventDetailView.Bottom + 12f;
            ActionButton.SetPreferredWidth();
            ActionButton.Left = 23f;
            ActionButton.Bottom = Height - 23f;

            titleLabel.Size = new Vector2(half - 46f, 40f);
            titleLabel.Left = half + 23f;
            titleLabel.Top = 100f;
            // The invisible button covers exactly the title's area.
            TitleInvisibleButton.Size = titleLabel.Size;
            FilterView.Size = new Vector2(half - 46f, 48f);
            FilterView.Left = half + 23f;
            FilterView.Top = titleLabel.Bottom + 12f;
            CreateEventButton.SetPreferredWidth();
            CreateEventButton.Left = half + 23f;
            CreateEventButton.Bottom = Height - 23f;
            // The lists fill the space between the filter and the create button, 12 units from
            // each, and the height never goes below zero. If the filter ends at 212 and the
            // button's top is at 600, the height is 600 - 12 - 212 - 12 = 364.
            ListsPageView.Size = new Vector2(half - 46f, Mathf.Max(0f, CreateEventButton.Top - 12f - FilterView.Bottom - 12f));
            ListsPageView.Left = half + 23f;
            ListsPageView.Top = FilterView.Bottom + 12f;
        }
    }
}
