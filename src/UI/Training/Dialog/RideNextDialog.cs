/*
 * Offers the next route once a ride is over: a preview of the route with the user's progress, an
 * end-the-ride button and a continue button that counts down ten seconds and then runs
 * RideNextAction. A PedalingChecker is polled every frame, and its activity callback pauses the
 * countdown while the user is not pedaling and resumes it once they are. Set must be called with
 * the route to fill the preview and choose the title text.
 */
using System;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.User;
using Sydenor.UI.ChangeRoute.Routes;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;
using Caliburn.Micro;
using Sydenor.Backend;
using UnityEngine.Events;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.DeviceSet;

namespace Sydenor.UI.Training.Dialog
{
	public class RideNextDialog : TwoButtonDialog
	{
        private const int Spacing = 16;
        private const int RouteViewWidth = 284;
        private const int RouteViewHeight = 188;
        
        /// <summary>
        /// Exposes the continue button's TimedAction; reading gives null if the right button is not
        /// a TimeoutButton, and setting does nothing while the right button has not been created.
        /// </summary>
        public Action RideNextAction
        {
            get => (RightButton as TimeoutButton)?.TimedAction;
            set
            {
                if (RightButton == null)
                    return;
                (RightButton as TimeoutButton).TimedAction = value;
            }
        }
        
        private RouteViewDesktop routeView;
        private RouteManager routeManager;
        private UnitSystem unitSystem;

        private PedalingChecker pedalingChecker;

        private static readonly TimeSpan ContinueTimeout = TimeSpan.FromSeconds(10);
        
        private string titleText;

        protected override void Awake()
        {
            base.Awake();

            routeManager = IoC.Get<RouteManager>();
            unitSystem = IoC.Get<IUserManager>().GetUser().UnitSystem;
            // The checker reads pedaling from the device-set manager and is given a one-second
            // TimeSpan.
            pedalingChecker = new PedalingChecker(IoC.Get<DeviceSetManager>(), TimeSpan.FromSeconds(1));
            pedalingChecker.ActivityChangedAction = UserActivityChanged;
        }

        protected override void Update()
        {
            base.Update();
            // Polled every frame; ActivityChangedAction is what turns a change into a pause or
            // resume.
            pedalingChecker?.CheckActivity();
        }

        protected override void Start()
        {
            base.Start();

            // Applies the current pedaling state once at Start, so a user who is not pedaling sees
            // the countdown paused from the beginning.
            UserActivityChanged(pedalingChecker.IsActive);
        }

        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateBlue(transform, I18n.Training.Get("endTheRideButton"));
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            // The countdown length comes from ContinueTimeout, 10 seconds.
            return ButtonFactory.CreateTimeoutButton(transform, I18n.General.Get("continueButton"), (int)ContinueTimeout.TotalSeconds, Colors.Green);
        }

        protected override string GetDialogTitle()
        {
            return titleText;
        }

        protected override void Initialize()
        {
            base.Initialize();

            routeView = UIRect.Create<RouteViewDesktop>(transform);
            
            // Removes the route view's MouseOverPointer component, so the preview has none inside
            // this dialog.
            Destroy(routeView.GetComponent<Common.MouseOverPointer>());
        }

        public void Set(RouteInfoData route, bool isTutorial)
        {
            var routeProgress = routeManager.GetRouteProgress(route);
            routeView.Set(route, routeProgress, unitSystem);
            // A new route and title can change sizes, so the layout is redone.
            NeedsLayoutChildren = true;

            if (isTutorial)
            {
                titleText = I18n.Training.Get("nextRouteDialogTitle");
            }
            else
            {
                titleText = I18n.Training.Get("nextRouteDialogTitleDefault");
            }

            // The title label already exists by now, so the new text is written to it directly as
            // well as kept for GetDialogTitle.
            dialogTitleLabel.Text = titleText;
        }

        private void UserActivityChanged(bool active)
        {
            if (RightButton == null)
                return;
            
            TimeoutButton timedActionButton = RightButton as TimeoutButton;
            if (active)
            {
                timedActionButton.Unpause();
            }
            else
            {
                timedActionButton.Pause();
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The title may wrap within the dialog width minus a 16-pixel margin on each side.
            dialogTitleLabel.TrimSize(Width - 32);

            dialogTitleLabel.Top = Spacing * 1;

            routeView.Size = new Vector2(RouteViewWidth, RouteViewHeight);
            routeView.CenterX = Width / 2f;
            routeView.Top = dialogTitleLabel.Bottom + Spacing;

            // Four spacings sit above the title, between title and route, between route and
            // buttons and below them: a 20-high title and 40-high buttons give 20 + 188 + 40 + 64
            // = 312.
            Height = dialogTitleLabel.Height + RouteViewHeight + MainButton.Height + Spacing * 4;
        }
    }
}
