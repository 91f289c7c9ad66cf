/*
 * Apple TV variant of the desktop screen: a shorter empty-state panel with the diary button hidden
 * and the label centred, and no diary focus link below Close.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Menu.Activity {
  public class LastActivitiesScreenAppleTv : LastActivitiesScreenDesktop {
    protected override void Initialize() {
      base.Initialize();

      noActivitiesView.Size = new Vector2(368f, 95f);
      trainingDiaryButton.Hidden = true;
    }

    protected override void LayoutChildren() {
      base.LayoutChildren();

      noActivitiesLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
    }

    protected override void SetDiaryNavigation(Sydenor.UI.Common.Navigation.Node close) {
    }
  }
}
