/*
 * Overlay screen where the user picks a training ride or a time trial for a route, with a settings
 * button in the title bar and quick settings along the bottom. Awake attaches the
 * RideModeSelectionScreenController and prepares the callback that quick settings use to re-check
 * time-trial availability. Initialize builds the views, and Set must run afterwards to fill them
 * for a route and sport profile. Both mode cards and the settings button close the screen before
 * running their action. Set also starts an asynchronous personal-best lookup whose result shows or
 * hides the PR option in quick settings.
 */
using System;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using Sydenor.UI.Menu.Settings;
using UnityEngine;

namespace Sydenor.UI.Dashboard.RideModeSelection
{
public class RideModeSelectionScreenBase : OverlayScreen
{
    private const string TrainingIconCycling = "Images/Icons/icon_ride_mode_training";
    private const string TrainingIconRunning = "Images/Icons/icon_run_mode_training";
    private const string TimeTrialIcon = "Images/Icons/icon_ride_mode_tt";

    private RideModeSelectionScreenController controller;
    protected TitleViewBase title;
    protected RideModeSelectionView trainingView;
    protected RideModeSelectionView timeTrialView;
    protected QuickSettingsView quickSettingsView;
    
    /// <summary>
    /// Created once in Awake so the same delegate goes to quick settings on every Set. It forwards
    /// to the controller, which calls back into EnableTimeTrial or DisableTimeTrial.
    /// </summary>
    private Action timeTrialAvailabilityAction;

    protected UIButton settingsButton;

    protected override void Awake()
    {
        controller = AddComponent<RideModeSelectionScreenController>();
        timeTrialAvailabilityAction = () =>
        {
            controller.UpdateTimeTrialAvailability();
        };
    }

    protected override void Initialize()
    {
        base.Initialize();
        SetBackground(Colors.Black64);
        CloseOnEscape = true;
            
        title = UIRect.Create<TitleViewBase>(transform);
        title.CloseButtonAction = Close;
        
        settingsButton = ButtonFactory.CreateWithBorder(transform, I18n.Other.Get("menuSettings"), Colors.Clear, Colors.White, Colors.White);
        settingsButton.name = "settingsButton";
        // Closes this overlay first, then pushes the settings screen.
        settingsButton.OnClick.AddListener(() =>
        {
            Close();
            controller.ShowSettings();
        });

        trainingView = UIRect.Create<RideModeSelectionView>(transform);
        trainingView.name = "trainingView";

        timeTrialView = UIRect.Create<RideModeSelectionView>(transform);
        timeTrialView.name = "timeTrialView";
        
        title.AddLeftSideContent(settingsButton);
        quickSettingsView = UIRect.Create<QuickSettingsView>(transform);
        quickSettingsView.name = "quickSettingsView";
    }

    protected override void LayoutChildren()
    {
        base.LayoutChildren();
        title.Width = Width;
        title.CenterX = Width / 2;
        title.Top = 0;
        
        // The two cards sit on either side of the centre line with a 24-unit gap, e.g. on a
        // 1920-wide screen training ends at 948 and time trial starts at 972.
        trainingView.Right = Width/2 - 12;
        trainingView.Top = 120;

        timeTrialView.Left = Width/2 + 12;
        timeTrialView.Top = 120;

        // Quick settings form a full-width, 240-high strip along the bottom edge.
        quickSettingsView.Size = new Vector2(Width, 240);
        quickSettingsView.Bottom = Bottom;
        quickSettingsView.CenterX = Width/2;
    }

    public void Set(Action startTrainingAction, Action startTimeTrialAction, Backend.User.Settings.SportProfile selectedSportProfile, int routeId)
    {
        // The route is stored on the controller first so that its route-based calls use it.
        controller.RouteId = routeId;
        
        // Any profile other than Cycling gets the running titles, descriptions and training icon.
        title.SetTitle(I18n.Dashboard.Get(selectedSportProfile ==  Backend.User.Settings.SportProfile.Cycling ? "selectRideMode" : "selectRunMode"));

        trainingView.Set(Resources.Load<Sprite>(selectedSportProfile == Backend.User.Settings.SportProfile.Cycling ? TrainingIconCycling : TrainingIconRunning),
            selectedSportProfile == Backend.User.Settings.SportProfile.Cycling ? I18n.Dashboard.Get("trainingTypeJustRide") : I18n.Dashboard.Get("trainingTypeJustRun"),
            selectedSportProfile == Backend.User.Settings.SportProfile.Cycling ? I18n.Dashboard.Get("trainingTypeTrainingDescription") : I18n.Dashboard.Get("trainingTypeJustRunDescription"));

        // Each card closes the overlay, then invokes its start action; with a null action the card
        // only closes.
        trainingView.OnClick.AddListener(() =>
            {
                Close();
                startTrainingAction?.Invoke();
            }
        );

        timeTrialView.Set(Resources.Load<Sprite>(TimeTrialIcon),
            I18n.Dashboard.Get(selectedSportProfile == Backend.User.Settings.SportProfile.Cycling ? "trainingTypeTimeTrial" : "trainingTypeTimedRun"),
            selectedSportProfile == Backend.User.Settings.SportProfile.Cycling ? I18n.Dashboard.Get("trainingTypeTimeTrialDescription") : I18n.Dashboard.Get("trainingTypeTimedRunDescription"));

        timeTrialView.OnClick.AddListener(() =>
        {
            Close();
            startTimeTrialAction?.Invoke();
        });

        // Hands the availability callback to quick settings, then starts the personal-best query,
        // which updates the PR option only when it completes.
        quickSettingsView.Set(routeId, timeTrialAvailabilityAction);
        CheckPRExistence(routeId);
    }

    /// <summary>
    /// Reactivates the card and restores the profile's normal description.
    /// </summary>
    public void EnableTimeTrial(Backend.User.Settings.SportProfile selectedSportProfile)
    {
        timeTrialView.Enable(selectedSportProfile == Backend.User.Settings.SportProfile.Cycling ? I18n.Dashboard.Get("trainingTypeTimeTrialDescription") : I18n.Dashboard.Get("trainingTypeTimedRunDescription"));
    }
    
    /// <summary>
    /// Keeps the card visible but makes it non-interactive and replaces its description with the
    /// not-available message.
    /// </summary>
    public void DisableTimeTrial()
    {
        timeTrialView.Disable(I18n.Dashboard.Get("timeTrialNotAvailableMessage"));
    }

    /// <summary>
    /// Set does not wait for this. ShowPROption runs once PersonalBestExists finishes, with true
    /// when a personal best was loaded.
    /// </summary>
    private async void CheckPRExistence(int routeId)
    {
        bool exists = await controller.PersonalBestExists(routeId);
        quickSettingsView.ShowPROption(exists);
    }
}
}
