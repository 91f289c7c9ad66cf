/*
 * Shows a carousel of upcoming events inside a rounded dark panel, with race and group-ride toggle
 * buttons at the top, arrow buttons at the sides and a page indicator underneath. An
 * UpcomingEventViewController component loads the events; ReloadData and the toggle buttons ask it
 * to reload. UpdateEvents copies the controller's list for one type into a pool of six reusable
 * slide views. Each page change runs UpdateOnPageChange, which syncs the indicator and arrows and
 * raises NavigationNeedsUpdate when the set of focusable buttons changes. Navigation then links
 * the active buttons into a directional focus graph and returns its outer edges.
 */
using Sydenor.Backend.Event;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using PeldaRia.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.UI.Dashboard.UpcomingEvents
{
    /// <summary>
    /// A view to show the upcoming events
    /// </summary>
    public class UpcomingEventsViewBase : UIView
    {
        /// <summary>
        /// Called when the navigation needs to be updated
        /// </summary>
        public Action NavigationNeedsUpdate;

        public const float Inset = 24;

        private const string RacesIconPath = "Images/Icons/icon-race";
        private const string GroupRidesIconPath = "Images/Icons/icon-groupride";
        private const string PreviousButtonIcon = "Images/Icons/arrow-left";
        private const string NextButtonIcon = "Images/Icons/arrow-right";

        /// <summary>
        /// Slides are created once in Initialize and reused. UpdateEvents indexes this list by
        /// event position, so it expects at most as many events as there are slides.
        /// </summary>
        private readonly List<EventDetailPageView> allSlides = new List<EventDetailPageView>();

        private readonly Dictionary<EventType, UIButton> toggleButtons = new Dictionary<EventType, UIButton>();

        /// <summary>
        /// Counts overlapping waiting requests from the controller and the slides, so the indicator
        /// stays up until every request has ended.
        /// </summary>
        private int waitingScreenCount = 0;
        private UIButton racesButton;
        private UIButton groupRidesButton;
        private UIButton previousButton;
        private UIButton nextButton;
        private UILabel noEventsLabel;
        private UIPageView pageView;
        private UIPageControl pageControl;
        private UIView backgroundImageView;
        private UIWaitingIndicatorView waitingIndicator;
        private UpcomingEventViewController controller;

        #region LifeCycleMethods

        /// <summary>
        /// Being async void, the reload is not awaited by callers, so ShowEventsOfType carries on
        /// at once.
        /// </summary>
        private async void ReloadEvents(EventType type)
        {
            await controller.ReloadEvents(type, WaitingScreen, true, true);
        }

        protected override void Initialize()
        {
            base.Initialize();

            controller = AddComponent<UpcomingEventViewController>();
            controller.WaitingStateChanged = WaitingScreen;

            backgroundImageView = UIRect.Create<UIView>(transform, "backgroundImageView");
            backgroundImageView.BackgroundColor = Colors.Black80;
            backgroundImageView.SetCornerRadius(16);
            backgroundImageView.MaskChildren = true;

            noEventsLabel = LabelFactory.Create(backgroundImageView.transform, I18n.Dashboard.Get("upcomingEventNoEvent"), 16, FontTypeFace.Proportional);
            noEventsLabel.name = "noEventsLabel";

            pageView = UIRect.Create<UIPageView>(backgroundImageView.transform, "pageView");
            // Any change of current page, including those made by the arrow buttons, refreshes the
            // indicator and the arrows.
            pageView.OnCurrentPageChanged.AddListener(a => UpdateOnPageChange());

            pageControl = UIRect.Create<UIPageControl>(transform, "pageControl");
            pageControl.ActiveColor = Colors.Yellow;
            pageControl.InactiveColor = Colors.White40;
            pageControl.Height = 32;

            previousButton = CreateArrowButton("previousButton", false);
            nextButton = CreateArrowButton("nextButton", true);

            racesButton = CreateToggleButton(I18n.Dashboard.Get("upcomingEventRacesButton"), RacesIconPath, EventType.Race, "racesButton");
            racesButton.BackgroundColor = Colors.Yellow;
            racesButton.Space = 8;

            groupRidesButton = CreateToggleButton(I18n.Dashboard.Get("upcomingEventGroupRidesButton"), GroupRidesIconPath, EventType.GroupRide, "groupRidesButton");

            // Six slides are built up front; UpdateEvents fills them by index.
            for (int i = 0; i < 6; i++)
            {
                allSlides.Add(AddSlide());
            }

            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
            waitingIndicator.Z = -500;
            waitingIndicator.SetTarget(backgroundImageView);
        }

        public async void ReloadData()
        {
            // Stops a reload that arrives after the view was destroyed. Otherwise it reloads
            // races, the type whose button starts highlighted.
            if (IsDestroyed())
            {
                return;
            }
            await controller.ReloadEvents(EventType.Race, WaitingScreen, true, true);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            pageControl.Width = Width;
            pageControl.Bottom = Height;

            backgroundImageView.Width = Width;
            // The panel fills the height left above the 32-unit page indicator; for example, a
            // 300-high view gives a 268-high panel.
            backgroundImageView.Height = Height - pageControl.Height;
            noEventsLabel.Size = backgroundImageView.Size;

            racesButton.Top = groupRidesButton.Top = Inset;
            // Inset * 2 / 3 is a 16-unit gap, and the pair is centered. With buttons 100 and 120
            // wide in a 400-wide view, the total is 236, races starts at 82 and group rides at
            // 198.
            var buttonsTotalWidth = racesButton.Width + groupRidesButton.Width + Inset * 2 / 3;
            racesButton.Left = (Width - buttonsTotalWidth) * 0.5f;
            groupRidesButton.Left = racesButton.Right + Inset * 2 / 3;

            // The arrows are centered on the panel rather than the whole view, because the panel
            // excludes the indicator strip.
            previousButton.CenterY = nextButton.CenterY = backgroundImageView.Height * 0.5f;
            previousButton.Left = 10;
            nextButton.Right = Width - 10;

            pageView.Size = backgroundImageView.Size;
            waitingIndicator.Size = Size;
        }

        #endregion
        #region Methods

        /// <summary>
        /// Update this view with events of a given type
        /// </summary>
        /// <param name="type">The type of the events to show in this view</param>
        public void UpdateEvents(EventType type)
        {
            // Null entries are skipped, but each slide keeps the index of its event, so page order
            // follows event order.
            var events = controller.Events(type);

            pageView.RemoveAllPages();
            for (int i = 0; i < events.Count; i++)
            {
                if (events[i] != null)
                {
                    allSlides[i].Controller.SetEventData(events[i]);
                    pageView.AddPage(allSlides[i]);
                }
            }
            // ShowPage(0) is called only when at least one page was added, and the no-events label
            // shows exactly when none was.
            if (pageView.PageCount > 0)
            {
                pageView.ShowPage(0);
            }
            noEventsLabel.Active = pageView.PageCount == 0;

            // Refreshes the arrows, the indicator and the navigation for the new page set,
            // including the empty case.
            UpdateOnPageChange();
        }

        private EventDetailPageView AddSlide()
        {
            // Created with no parent; UpdateEvents hands it to the page view.
            var view = UIRect.Create<EventDetailPageView>(null, "EventDetailPageView");
            view.Size = new Vector2(255, 85);
            view.GetServerTimeUtc = controller.GetServerTime;
            view.WaitingStateChanged = WaitingScreen;
            // The lambda reads NavigationNeedsUpdate each time it runs, so a slide fires whatever
            // handler is assigned then, not the one present at creation.
            view.NavigationNeedsUpdate = () => NavigationNeedsUpdate?.Invoke();
            return view;
        }

        private UIButton CreateToggleButton(string label, string iconPath, EventType eventType, string name)
        {
            var button = ButtonFactory.CreateWhite(backgroundImageView.transform, label, Resources.Load<Sprite>(iconPath), ButtonSize.Small, ButtonStyle.Round);
            button.Image.Color = Colors.Black;
            button.Image.Height = 16;

            button.name = name;
            button.MinWidth = 0;
            button.SetPreferredWidth();

            button.OnClick.AddListener(() => ShowEventsOfType(eventType));

            // Dictionary.Add throws on a repeated key, so each EventType can have only one toggle.
            toggleButtons.Add(eventType, button);
            return button;
        }

        private UIButton CreateArrowButton(string name, bool next)
        {
            var button = UIRect.Create<UIButton>(backgroundImageView.transform, name);
            button.AddComponent<MouseOverPointer>();
            button.BackgroundColor = Colors.Clear;
            button.Image.Size = new Vector2(Inset, 48);
            // The icon is 24 x 48 and the button 1.5 times that, 36 x 72.
            button.Size = button.Image.Size * 1.5f;
            button.Image.Sprite = Resources.Load<Sprite>(next ? NextButtonIcon : PreviousButtonIcon);
            button.Image.Color = Colors.White25;
            button.CornerRadius = Vector4.one * 10;
            button.OnClick.AddListener(() => ChangePage(next));
            button.Hidden = true;
            return button;
        }

        private void ShowEventsOfType(EventType type)
        {
            // Highlights only the chosen type's button in yellow and resets the others to white.
            toggleButtons.ForEach(b => b.Value.BackgroundColor = b.Key == type ? Colors.Yellow : Colors.White);
            ReloadEvents(type);
            // The reload is not awaited, so this call sees the pages as they were before the new
            // events arrive.
            UpdateOnPageChange();
        }

        private void UpdateOnPageChange()
        {
            // The old states are captured first, so a change in any of the three focusable buttons
            // can be detected after the update.
            var previousButtonActive = previousButton.Active;
            var nextButtonActive = nextButton.Active;
            var registerButtonActive = pageView.PageCount > 0 && ((EventDetailPageView)pageView.GetCurrentPage()).RegisterButton.Active;

            pageControl.PageCount = pageView.PageCount;
            if (pageView.PageCount > 0)
            {
                pageControl.CurrentPage = pageView.CurrentPage;
            }
            // An arrow is active only when a neighbour page exists. With 3 pages and page 0 shown,
            // previous is off and next is on; at page 2 it is the reverse.
            previousButton.Active = pageView.PageCount != 0 && pageView.CurrentPage != 0;
            nextButton.Active = pageView.PageCount != 0 && pageView.CurrentPage < pageView.PageCount - 1;

            // Raising the event only when something changed avoids rebuilding the focus graph for
            // pages that expose the same buttons.
            if (previousButton.Active != previousButtonActive || nextButton.Active != nextButtonActive || registerButtonActive != (pageView.PageCount > 0 && ((EventDetailPageView)pageView.GetCurrentPage()).RegisterButton.Active))
            {
                NavigationNeedsUpdate?.Invoke();
            }
        }

        private void ChangePage(bool forward)
        {
            if (forward)
            {
                pageView.ShowNextPage();
                return;
            }
            pageView.ShowPreviousPage();
        }

        private void WaitingScreen(bool active)
        {
            // A surplus hide is clamped at zero, so the count cannot go negative. For example,
            // true, true, false leaves 1 and the indicator stays visible.
            waitingScreenCount += active ? 1 : -1;
            if (waitingScreenCount < 0)
            {
                waitingScreenCount = 0;
            }
            if (waitingScreenCount > 0)
            {
                waitingIndicator.Show();
                return;
            }
            waitingIndicator.Hide();
        }

        #endregion
        #region Navigation

        /// <summary>
        /// Updates the navigation nodes for the view. 
        /// Buttons are nodes.
        /// </summary>
        public NavBox Navigation(UINavigation navigation, NavBox surroundings)
        {
            // Nodes are created only for active buttons. Missing ones are null, and the ?? chains
            // below fall through to the next candidate.
            var racesNode = navigation.Add(racesButton.ButtonComponent);
            var groupRidesNode = navigation.Add(groupRidesButton.ButtonComponent);
            Node registerNode = pageView.PageCount > 0 && ((EventDetailPageView)pageView.GetCurrentPage()).RegisterButton.Active ? navigation.Add(((EventDetailPageView)pageView.GetCurrentPage()).RegisterButton.ButtonComponent) : null;
            Node previousNode = previousButton.Active ? navigation.Add(previousButton.ButtonComponent) : null;
            Node nextNode = nextButton.Active ? navigation.Add(nextButton.ButtonComponent) : null;

            // Down from races prefers the left arrow, then the right arrow, then the register
            // button, and finally the surrounding bottom.
            racesNode.Right(groupRidesNode).Left(previousNode ?? surroundings.Left).Down(previousNode ?? nextNode ?? registerNode ?? surroundings.Bottom).Up(surroundings.Top);
            groupRidesNode.Left(racesNode).Right(nextNode ?? surroundings.Right).Down(nextNode ?? previousNode ?? registerNode ?? surroundings.Bottom).Up(surroundings.Top);

            previousNode?.Up(racesNode).Right(racesNode).Down(registerNode ?? surroundings.Bottom).Left(surroundings.Left);
            nextNode?.Up(groupRidesNode).Left(groupRidesNode).Down(registerNode ?? surroundings.Bottom).Right(surroundings.Right);

            // The register button sits below the others, and up leads to the right arrow or,
            // without it, to group rides.
            registerNode?.Up(nextNode ?? groupRidesNode).Left(previousNode ?? racesNode).Right(nextNode ?? groupRidesNode).Down(surroundings.Bottom);

            // The four entries are the nodes neighbours should land on, in NavBox's constructor
            // order. With no arrows and no register button, races fills the first and fourth
            // entries and group rides the second and third.
            return new NavBox(racesNode, nextNode ?? registerNode ?? groupRidesNode, registerNode ?? nextNode ?? groupRidesNode, previousNode ?? racesNode);
        }

        #endregion
    }
}
