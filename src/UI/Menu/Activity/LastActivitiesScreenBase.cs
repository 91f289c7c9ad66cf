/*
 * Shared base for the last-activities screen on every platform: a title bar, a rounded list of
 * pending activities, and an empty-state panel with a button that opens the training diary.
 * Subclasses supply the title bar through CreateTitleView. The list view's two callbacks are wired
 * to OnActivitiesUpdated and OnActivityUpdated. These swap the list for the panel when no
 * activities remain and give subclasses a hook for per-row changes.
 */
using System.Collections.Generic;
using Sydenor.UI.Activity;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Menu.Activity {
  public abstract class LastActivitiesScreenBase : ScreenWithBackground {
    protected TitleViewBase titleView;
    protected ActivitiesListView activitiesListView;
    protected UIView noActivitiesView;
    protected UILabel noActivitiesLabel;
    protected UIButton trainingDiaryButton;

    private LastActivitiesScreenController controller;

    protected abstract TitleViewBase CreateTitleView();

    protected override void Awake() {
      base.Awake();

      // Added in Awake because Initialize reads controller for the diary button's listener and for
      // BuildConfig.
      controller = AddComponent<LastActivitiesScreenController>();
    }

    protected override void Initialize() {
      base.Initialize();

      CloseOnEscape = true;

      titleView = CreateTitleView();
      titleView.SetTitle(I18n.Other.Get("lastActivitiesTitle"));
      titleView.CloseButtonAction = Close;

      activitiesListView = UIRect.Create<ActivitiesListView>(transform);
      // Makes the list 100 units narrower and 150 shorter than the screen; LayoutChildren
      // recomputes this so the list follows size changes.
      activitiesListView.Size = new Vector2(Width - 100, Height - 150);
      activitiesListView.SetCornerRadius(16);
      activitiesListView.MaskChildren = true;
      activitiesListView.BackgroundColor = Colors.White25;
      activitiesListView.ActivitiesUpdated = OnActivitiesUpdated;
      activitiesListView.ActivityUpdated = OnActivityUpdated;

      noActivitiesView = UIRect.Create<UIView>(transform, "noActivitiesView");
      noActivitiesView.Size = new Vector2(368f, 125f);
      noActivitiesView.SetCornerRadius(16f);
      noActivitiesView.BackgroundColor = Colors.White25;

      noActivitiesLabel = LabelFactory.Create(noActivitiesView.transform, 16, Fonts.WorkSansBlack);
      noActivitiesLabel.Size = new Vector2(336f, 63f);
      noActivitiesLabel.Color = Colors.White;
      noActivitiesLabel.Text = I18n.Other.Get("lastActivitiesAllUploadedLabel");

      trainingDiaryButton = ButtonFactory.CreateBlue(noActivitiesView.transform, I18n.Other.Get("lastActivitiesOpenDiaryButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
      trainingDiaryButton.OnClick.AddListener(controller.ShowTrainingDiary);

      // In this build the panel is 30 units shorter and the diary button is hidden, the same
      // change the Apple TV screen makes.
      if (controller.BuildConfig.IsLorvavoApp) {
        noActivitiesView.Size = new Vector2(368f, 95f);
        trainingDiaryButton.Hidden = true;
      }
    }

    protected override void LayoutChildren() {
      base.LayoutChildren();

      titleView.Width = Width;
      titleView.Layout(0.5f, 0f, 0.5f, 0f, 0f, 0f, 0f, 0f);

      activitiesListView.Size = new Vector2(Width - 100, Height - 150);
      // The list starts right below the title bar, using the bar's height as the vertical offset.
      activitiesListView.Layout(0.5f, 0f, 0.5f, 0f, 0f, titleView.GetHeight(), 0f, 0f);

      noActivitiesView.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
      noActivitiesLabel.Layout(0.5f, 0f, 0.5f, 0, 0, 0f, 0f, 0f);
      trainingDiaryButton.Layout(0.5f, 1f, 0.5f, 1f, 0f, 0f, 0f, 10f);
    }

    protected virtual void ShowNoActivitiesView(bool show) {
      // The list and the empty panel are never active together.
      activitiesListView.Active = !show;
      noActivitiesView.Active = show;
    }

    protected virtual void OnActivitiesUpdated(IList<IActivityDataViewModel> activities) {
      // A null list counts as empty, so the panel shows.
      var showNoActivitiesView = activities == null || activities.Count == 0;
      ShowNoActivitiesView(showNoActivitiesView);
    }

    protected virtual void OnActivityUpdated(IActivityDataViewModel activity) {

    }
  }
}
