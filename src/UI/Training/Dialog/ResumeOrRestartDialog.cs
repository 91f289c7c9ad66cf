/*
 * Asks whether to resume the training or start it from the beginning, and lets a remote companion
 * app answer on the user's behalf. On Awake it subscribes to the event aggregator and tells the
 * app-state provider that this dialog is open; OnDestroy undoes both. Each answer (resume button,
 * from-start button or the from-start button's ten-second countdown running out) sends an
 * analytics event with the matching choice. An incoming dialog action is turned into a click on
 * the matching button, so remote and local answers take the same path.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Training.Dialog
{
    public class ResumeOrRestartDialog : TwoButtonDialog, IHandle<CompAppActionMessage<AppTrainingSessionData.CompAppDialogActionData>>
    {
        private ISignalRAppStateProvider appStateProvider;
        private TimeoutButton countdownButton;
        private IEventAggregator messenger;
        private IAnalyticEventManager analyticEventManager;
        private IResumeOrRestartAnalyticEvent resumeOrRestartAnalyticEvent;

        protected override void Awake()
        {
            messenger = IoC.Get<IEventAggregator>();
            // Handle is declared explicitly below; subscribing with BeginOnUIThread delivers it on
            // the UI thread, where touching the buttons is allowed.
            messenger.SubscribeBeginOnUIThread(this);

            appStateProvider = IoC.Get<ISignalRAppStateProvider>();
            // The ?. skips the call when no provider is available, and OnDestroy guards the reset
            // the same way.
            appStateProvider?.SetTrainingSessionDialog(AppTrainingSessionData.DialogType.ResumeOrRestartJustRide);

            analyticEventManager = IoC.Get<IAnalyticEventManager>();
            resumeOrRestartAnalyticEvent = new ResumeOrRestartAnalyticEvent(analyticEventManager);
        }

        protected override void Initialize()
        {
            this.GetAnalytics();
            
            base.Initialize();
            
            dialogTitleLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            dialogTitleLabel.VerticalOverflow = VerticalWrapMode.Overflow;
            // The title wraps within at least 336 pixels, or within the two buttons plus their
            // 12-pixel gap if that is wider.
            dialogTitleLabel.TrimSize(Mathf.Max(336, MainButton.Width + RightButton.Width + 12));

            // The dialog is the wider of the button row plus 44 (12 gap and 16 margin each side)
            // or the title plus 32. With buttons 150 and 170 wide: 364 against 336 + 32 = 368, so
            // the width is 368.
            Width = Math.Max(MainButton.Width + RightButton.Width + 44, dialogTitleLabel.Width + 32);
            // 48 covers the 16-pixel top margin, the 16 between title and buttons, and 16 below
            // the buttons.
            Height = dialogTitleLabel.Height + MainButton.Height + 48;
            MainButton.OnClick.AddListener(MainButtonClickHandler);
            RightButton.OnClick.AddListener(RightButtonClickHandler);

            // countdownButton is assigned only in CreateRightButton, so this line needs the
            // buttons to exist already.
            countdownButton.TimedAction = TimeoutHandler;
        }

        private void MainButtonClickHandler()
        {
            resumeOrRestartAnalyticEvent.WithUserChoice(IResumeOrRestartAnalyticEvent.ResumeOrRestartChoice.Resume).SendAsync();
        }

        private void RightButtonClickHandler()
        {
            resumeOrRestartAnalyticEvent.WithUserChoice(IResumeOrRestartAnalyticEvent.ResumeOrRestartChoice.FromStart).SendAsync();
        }
        
        private void TimeoutHandler()
        {
            resumeOrRestartAnalyticEvent.WithUserChoice(IResumeOrRestartAnalyticEvent.ResumeOrRestartChoice.Timeout).SendAsync();
            // Unlike the two click handlers, the timeout closes the dialog itself, since no click
            // precedes it.
            Hide();
        }

        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateBlue(parent, I18n.Training.Get("continueOrRestartDialogResume"));
        }
        
        protected override UIButton CreateRightButton(Transform parent)
        {
            NeedsLayoutChildren = true;
            // The right button counts down from 10 seconds and then calls TimeoutHandler.
            countdownButton = ButtonFactory.CreateTimeoutButton(parent, I18n.Training.Get("continueOrRestartDialogFromTheStart"), 10, Colors.Green);
            return countdownButton;
        }

        protected override string GetDialogTitle()
        {
            return I18n.Training.Get("continueOrRestartDialogTitle");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            dialogTitleLabel.Top = 16;
            dialogTitleLabel.Left = 16;
            float buttonsWidth = MainButton.Width + RightButton.Width + 12;

            MainButton.Top = RightButton.Top = dialogTitleLabel.Bottom + 16;
            // Centers the buttons as one group: a 368-wide dialog with a 332-wide row puts the
            // main button at 18.
            MainButton.Left = (Width - buttonsWidth) / 2;
            RightButton.Left = MainButton.Right + 12;
        }

        void IHandle<CompAppActionMessage<AppTrainingSessionData.CompAppDialogActionData>>.Handle(CompAppActionMessage<AppTrainingSessionData.CompAppDialogActionData> message)
        {
            // Only dialog actions aimed at this dialog type are handled; any other message is
            // ignored.
            if (message.Action != Backend.Network.SignalR.Hubs.CompApp.CompAppIncomingActionType.DialogAction || message.Data.Dialog != AppTrainingSessionData.DialogType.ResumeOrRestartJustRide)
            {
                return;
            }

            // Cancel maps to the resume button and every other action type to the from-start
            // button; invoking OnClick runs the same analytics listener as a real click.
            if (message.Data.Type == AppTrainingSessionData.DialogActionType.Cancel)
            {
                MainButton.OnClick?.Invoke();
            }
            else
            {
                RightButton.OnClick?.Invoke();
            }

            Hide();
        }

        protected override void OnDestroy()
        {
            // Setting None clears the dialog state that Awake reported to the provider.
            appStateProvider?.SetTrainingSessionDialog(AppTrainingSessionData.DialogType.None);
            messenger.Unsubscribe(this);
            
            base.OnDestroy();
        }
    }
}
