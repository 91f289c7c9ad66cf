/*
 * Base screen for an event's start list. Its controller is added in Awake, and the subclass
 * supplies the title bar through CreateTitleView. SetRacers passes the riders straight to the list
 * view, which sits centred below the title.
 */
using System.Collections.Generic;
using Sydenor.Backend.Event;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event
{
    /// <summary>
    /// The start list of an event: the riders registered for it, with their age and FTP. The
    /// controller loads them once the screen has started; subclasses supply the platform's title
    /// bar.
    /// </summary>
    public abstract class StartListScreenBase : ScreenWithBackground
    {
        protected TitleViewBase titleView;
        protected StartListView startListView;

        public StartListScreenController Controller { get; private set; }

        protected abstract TitleViewBase CreateTitleView();

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<StartListScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Escape closes the screen, just as the title's close button does.
            CloseOnEscape = true;

            titleView = CreateTitleView();
            titleView.SetTitle(I18n.Dashboard.Get("onlineRacesStartList"));
            titleView.CloseButtonAction = Close;

            startListView = UIRect.Create<StartListView>(transform, nameof(startListView));
            startListView.SetCornerRadius(16);
            startListView.MaskChildren = true;
            startListView.BackgroundColor = Colors.White25;
        }

        public virtual void SetRacers(List<EventRiderData> racers)
        {
            startListView.SetRacers(racers);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleView.Width = Width;
            titleView.Layout(0.5f, 0f, 0.5f, 0f, 0f, 0f, 0f, 0f);

            // The list is at most 900 wide, otherwise 100 narrower than the screen, and 150
            // shorter than the screen: on a 1280 by 720 screen it is 900 by 570.
            startListView.Size = new Vector2(Mathf.Min(Width - 100, 900f), Height - 150);
            // Placed below the title bar by offsetting it by the title's height.
            startListView.Layout(0.5f, 0f, 0.5f, 0f, 0f, titleView.GetHeight(), 0f, 0f);
        }
    }
}
