/*
 * A dashboard button that, every frame, compares the selected event's start with server time and
 * shows one of three layouts: register, unregister or registered with a countdown to start, an
 * entering countdown ring, or elapsed race time. Update picks a Show method. Each Show method
 * toggles which layout is active, sets colour and text, then assigns ButtonState. The setter fires
 * ButtonStateChanged and requests a layout only on a real change. LayoutChildren and
 * SetPreferredWidth size and place whichever layout matches ButtonState. DashboardController must
 * be set before the first Update.
 */
using System;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.Backend.Event;
using Sydenor.Backend;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Dashboard.Event
{
    public class EventDashboardActionButton : UIButton
    {
        /// <summary>
        /// None is the starting value; LayoutChildren and SetPreferredWidth have no case for it, so
        /// nothing is placed or resized until a Show method runs.
        /// </summary>
        private enum ActionButtonState
        {
            None,
            Register,
            Registered,
            Unregister,
            InProgress,
            Start
        }

        private const string CountdownIcon = "Images/Icons/icon-sanduhr";
        private const string CountdownBackground = "Images/Backgrounds/race_countdown_background";
        private const string ClockIcon = "Images/Icons/icon-clock";

        public EventsDashboardViewController DashboardController { get; set; }

        /// <summary>
        /// Invoked from the ButtonState setter on each actual state change, before the layout
        /// request is raised.
        /// </summary>
        public Action ButtonStateChanged;

        private UIRect registerLayout;
        private UIRect startLayout;
        private UIRect inProgressLayout;
        
        private UILabel registerLabel;
        private UIImageLabel countdownLabel;

        private UILabel startLabel;
        private UILabel startCountdownLabel;
        private UIImage startCountdownBackground;

        private UIImageLabel raceTimeLabel;
        private UILabel inProgressStartLabel;

        private ActionButtonState buttonState;
        /// <summary>
        /// Assigning the current value returns early, so the Show methods can set it every frame
        /// without firing ButtonStateChanged or forcing a relayout each time.
        /// </summary>
        private ActionButtonState ButtonState
        {
            get => buttonState;
            set
            {
                if( buttonState == value )
                    return;

                buttonState = value;
                ButtonStateChanged?.Invoke();
                NeedsLayoutChildren = true;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            SetCornerRadius(Height);

            // All three layouts are built once here; the Show methods switch between them only by
            // toggling Active.
            registerLayout = Create<UIRect>(transform, "registerLayout");
            registerLabel = LabelFactory.Create(registerLayout.transform, 25, Fonts.WorkSansBlack);
            registerLabel.name = "registerLabel";
            registerLabel.Size = new Vector2(225, 33);

            countdownLabel = ImageLabelFactory.Create(registerLayout.transform, Resources.Load<Sprite>(CountdownIcon), null, 16, Fonts.DriveMonoExtraBold);
            countdownLabel.name = "countdownLabel";
            countdownLabel.Size = new Vector2(225, 20);
            countdownLabel.Space = 2;
            countdownLabel.Image.Size = countdownLabel.Image.NativeSize / 2;
            
            startLayout = Create<UIRect>(transform, "startLayout");
            startLabel = LabelFactory.Create(startLayout.transform, 36, Fonts.WorkSansBlack);
            startLabel.name = "startLabel";
            startLabel.Text = I18n.Dashboard.Get("enterButton");
            startLabel.Alignment = TextAnchor.MiddleLeft;
            startLabel.Size = new Vector2(123, 45);
            // Auto sizing is turned on only when the localized text is wider than the 123 wide
            // box, so short translations keep the 36 font size.
            startLabel.EnableAutoSizing = startLabel.GetTrimmedSize().x > startLabel.Size.x;
            
            startCountdownBackground = Create<UIImage>(startLayout.transform, "startCountdownBackground");
            startCountdownBackground.Sprite = Resources.Load<Sprite>(CountdownBackground);
            startCountdownBackground.Size = startCountdownBackground.NativeSize / 2;
            // The countdown background is a radial fill that starts at the top and runs
            // counter-clockwise; ShowEntering sets its FillAmount from the seconds left.
            startCountdownBackground.ImageType = UnityEngine.UI.Image.Type.Filled;
            startCountdownBackground.FillMethod = UnityEngine.UI.Image.FillMethod.Radial360;
            startCountdownBackground.ImageComponent.fillOrigin = (int)UnityEngine.UI.Image.Origin360.Top;
            startCountdownBackground.ImageComponent.fillClockwise = false;
            
            startCountdownLabel = LabelFactory.Create(startCountdownBackground.transform, 36, Fonts.DriveMonoExtraBold);
            startCountdownLabel.name = "startCountdownLabel";

            inProgressLayout = Create<UIRect>(transform, "inProgressLayout");
            inProgressStartLabel = LabelFactory.Create(inProgressLayout.transform, 36, Fonts.WorkSansBlack);
            inProgressStartLabel.name = "inProgressStartLabel";
            inProgressStartLabel.Text = I18n.Dashboard.Get("enterButton");
            inProgressStartLabel.Size = new Vector2(225, 33);

            raceTimeLabel = ImageLabelFactory.Create(inProgressLayout.transform, Resources.Load<Sprite>(ClockIcon), null, 16, Fonts.DriveMonoExtraBold);
            raceTimeLabel.name = "raceTimeLabel";
            raceTimeLabel.Image.Size = raceTimeLabel.Image.NativeSize / 2;
            raceTimeLabel.Space = 2;
            raceTimeLabel.Size = new Vector2(225, 20);
        }

        protected override void Update()
        {
            base.Update();
            
            // With no selected event nothing is recomputed and the button keeps its last state and
            // text.
            if (DashboardController.SelectedEvent == null)
                return;

            double startGapSeconds;
            // If the race time is not synchronized the frame is skipped, so the previous display
            // stays on screen.
            try
            {
                startGapSeconds = (DashboardController.SelectedEvent.StartTimeUtc - DashboardController.ServerTimeUtc).TotalSeconds;
            }
            catch( RaceTimeNotSynchronizedException )
            {
                return;
            }
            
            // A negative gap means the start has passed. For example, a start at 10:00:00 with
            // server time 10:02:05 gives -125, shown as 125 seconds of race time.
            if( startGapSeconds < 0 )
            {
                ShowInProgress( startGapSeconds );
                return;
            }

            // One second is added before the thresholds and displays. A raw gap of 59.5 becomes
            // 60.5, still above 60, so the register states last until just under 59 raw seconds.
            startGapSeconds += 1;

            // Registered users see unregister or registered while the event is planned and more
            // than 60 s away, depending on whether in-app registration is possible; otherwise they
            // see the entering countdown.
            if( DashboardController.SelectedEvent.IsUserRegistered( DashboardController.LoggedUserId ) )
            {
                if( DashboardController.SelectedEvent.Status == EventStatus.Planned && startGapSeconds > 60 )
                {
                    if( DashboardController.SelectedEvent.IsInAppRegistrationPossible() )
                    {
                        ShowUnregister( startGapSeconds );
                    }
                    else
                    {
                        ShowRegistered( startGapSeconds );
                    }
                }
                else
                {
                    ShowEntering( startGapSeconds );
                }
            }
            else
            {
                // Unregistered users can register under the same planned and over-60 s condition;
                // once past it they also get the entering countdown.
                if ( DashboardController.SelectedEvent.Status == EventStatus.Planned && startGapSeconds > 60)
                {
                    ShowRegister( startGapSeconds );
                }
                else
                {
                    ShowEntering( startGapSeconds );
                }
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Each case places only its own layout; the other layouts are inactive, so they are
            // left as they were.
            switch (ButtonState)
            {
                case ActionButtonState.Register:
                case ActionButtonState.Registered:
                case ActionButtonState.Unregister:
                {
                    registerLayout.Size = Size;
                    registerLayout.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
                    registerLabel.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 20);
                    countdownLabel.Layout(0.5f, 0, 0.5f, 0, 0, 20, 0, 0);
                    countdownLabel.Label.Top = 1;
                    break;
                }

                case ActionButtonState.InProgress:
                {
                    inProgressLayout.Size = Size;
                    inProgressLayout.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
                    inProgressStartLabel.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 20);
                    raceTimeLabel.Layout(0.5f, 0, 0.5f, 0, 0, 20, 0, 0);
                    raceTimeLabel.Label.Top = 2;
                    break;
                }

                case ActionButtonState.Start:
                {
                    startLayout.Size = Size;
                    // The countdown circle sits 7 from the left edge and the start label 97 from
                    // it, to the right of the circle.
                    startCountdownBackground.Layout(0, 0.5f, 0, 0.5f, 7, 0, 0, 0);
                    startCountdownLabel.Size = startCountdownBackground.Size;
                    startCountdownLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f);
                    startLabel.Layout(0, 0.5f, 0, 0.5f, 97, 0, 0, 0);
                    break;
                }
            }
        }

        public override void SetPreferredWidth()
        { 
            // Register states and InProgress use at least 225, or the label width plus 28: a 210
            // wide label gives 238. Start adds the circle width to the label width, counting the
            // label as at least 123.
            switch (ButtonState)
            {
                case ActionButtonState.Register:
                case ActionButtonState.Registered:
                case ActionButtonState.Unregister:
                {
                    var width = registerLabel.GetTrimmedSize().x;
                    Width = Mathf.Max(225, width + 28);
                    registerLabel.Size = new Vector2(width, 33);
                    break;
                }

                case ActionButtonState.InProgress:
                {
                    var width = inProgressStartLabel.GetTrimmedSize().x;
                    Width = Mathf.Max(225, width + 28);
                    inProgressStartLabel.Size = new Vector2(width, 33);
                    break;
                }

                case ActionButtonState.Start:
                {
                    var width = startLabel.GetTrimmedSize().x;
                    Width = startCountdownBackground.Width + Mathf.Max(123, width) + 28;
                    startLabel.Size = new Vector2(width, 45);
                    break;
                }
            }
            
            // A layout is requested after resizing so the children are placed against the new
            // Width.
            NeedsLayoutChildren = true;
        }

        private void ShowInProgress(double startGapSeconds)
        {
            inProgressLayout.Active = true;
            registerLayout.Active = false;
            startLayout.Active = false;

            BackgroundColor = Colors.Green;
            // The gap is negative here, so its absolute value is the time since the start.
            raceTimeLabel.Label.Text = TimeFormatter.Format(Math.Abs(startGapSeconds), TimeFormat.Style1);
            raceTimeLabel.Label.TrimSize();
            raceTimeLabel.NeedsLayoutChildren = true;

            ButtonState = ActionButtonState.InProgress;
        }

        private void ShowEntering(double startGapSeconds)
        {
            registerLayout.Active = false;
            inProgressLayout.Active = false;
            startLayout.Active = true;

            BackgroundColor = Colors.Green;
            // The ring fills in proportion to a 90 s window; for example, 45 s left gives 0.5.
            startCountdownBackground.FillAmount = (float)startGapSeconds / 90;

            // Under 90 s the seconds are shown at size 36. From 90 s on, whole minutes with an
            // apostrophe are shown at size 25, so 150 s shows 2'.
            if (startGapSeconds < 90)
            {
                startCountdownLabel.FontSize = 36;
                // Format "0" rounds to the nearest second, so 45.6 shows 46.
                startCountdownLabel.Text = startGapSeconds.ToString("0");
            }
            else
            {
                startCountdownLabel.FontSize = 25;
                startCountdownLabel.Text = $"{(int)(startGapSeconds / 60)}'";
            }

            ButtonState = ActionButtonState.Start;
        }

        private void ShowUnregister(double startGapSeconds)
        {
            // Orange is used only for the unregister state; register and registered both use blue.
            BackgroundColor = Colors.Orange;
            registerLabel.Text = I18n.Dashboard.Get("unregisterButton");
            ShowRegisterCommon(startGapSeconds);

            ButtonState = ActionButtonState.Unregister;
        }

        private void ShowRegister(double startGapSeconds)
        {
            BackgroundColor = Colors.Blue;
            registerLabel.Text = I18n.Dashboard.Get("registerButton");
            ShowRegisterCommon(startGapSeconds);

            ButtonState = ActionButtonState.Register;
        }

        private void ShowRegistered(double startGapSeconds)
        {
            BackgroundColor = Colors.Blue;
            registerLabel.Text = I18n.Dashboard.Get("registeredButton");
            ShowRegisterCommon(startGapSeconds);

            ButtonState = ActionButtonState.Registered;
        }

        /// <summary>
        /// Shared by the three registration states: activates the register layout and writes the
        /// time left to start using Style14.
        /// </summary>
        private void ShowRegisterCommon(double startGapSeconds)
        {
            registerLayout.Active = true;
            inProgressLayout.Active = false;
            startLayout.Active = false;

            countdownLabel.Label.Text = TimeFormatter.Format(startGapSeconds, TimeFormat.Style14);
            countdownLabel.Label.TrimSize();
            countdownLabel.NeedsLayoutChildren = true;
        }
    }
}
