/*
 * Desktop variant that adds focus navigation between buttons. UpdateNavigation rebuilds the whole
 * focus graph from scratch whenever the visible rows change, the empty panel is toggled, or a
 * row's state changes. It always makes Close the default node.
 */
using Sydenor.UI.Activity;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.UI.Menu.Activity {
  public class LastActivitiesScreenDesktop : LastActivitiesScreenBase {
    private UINavigation navigation;

    protected override void Initialize() {
      base.Initialize();

      activitiesListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);

      navigation = AddComponent<UINavigation>();
      navigation.AnimateTransition = false;

      UpdateNavigation();
    }

    protected override TitleViewBase CreateTitleView() {
      return UIRect.Create<TitleViewDesktop>(transform);
    }

    protected override void ShowNoActivitiesView(bool show) {
      base.ShowNoActivitiesView(show);

      UpdateNavigation();
    }

    /// <summary>
    /// Does nothing while the navigation component is disabled.
    /// </summary>
    private void UpdateNavigation() {
      if (!navigation.enabled) {
        return;
      }

      navigation.Clear();
      var close = navigation.Add(titleView.CloseButton.ButtonComponent);

      if(activitiesListView.Active) {
        var uploadButtons = new List<Node>();
        var deleteButtons = new List<Node>();
        // Only rows with a visible upload button join the graph. SetImportState hides both buttons
        // together, so the two lists stay the same length and index j pairs them.
        foreach (var view in activitiesListView.VisibleItems) {
          if(view is ActivityView activityView) {
            if(!activityView.UploadAgainButton.Hidden) {
              var uploadButton = navigation.Add(activityView.UploadAgainButton.ButtonComponent);
              uploadButtons.Add(uploadButton);

              var deleteButton = navigation.Add(activityView.DeleteButton.ButtonComponent);
              deleteButtons.Add(deleteButton);
            }
          }
        }

        var firstUploadButton = uploadButtons.FirstOrDefault();
        // With no upload buttons this passes null, leaving Close with no downward link.
        close.Down(firstUploadButton);

        // Builds two vertical chains with Close at the top. With two rows, upload[0] goes up to
        // Close, down to upload[1] and right to delete[0]; delete[1] goes up to delete[0], down to
        // nothing and left to upload[1].
        for (int j = 0; j < uploadButtons.Count; j++) {
          var prevNode = j > 0 ? uploadButtons[j - 1] : close;
          var nextNode = j < uploadButtons.Count - 1 ? uploadButtons[j + 1] : null;
          uploadButtons[j].Up(prevNode).Down(nextNode).Right(deleteButtons[j]);

          var prevDeleteNode = j > 0 ? deleteButtons[j - 1] : close;
          var nextDeleteNode = j < deleteButtons.Count - 1 ? deleteButtons[j + 1] : null;
          deleteButtons[j].Up(prevDeleteNode).Down(nextDeleteNode).Left(uploadButtons[j]);
        }
      } else {
        // With the empty panel shown, Close links to the diary button instead; subclasses may
        // override this.
        SetDiaryNavigation(close);
      }

      navigation.Default = close;
      navigation.UpdateTopology();
    }

    protected virtual void SetDiaryNavigation(Node close) {
      var openDiary = navigation.Add(trainingDiaryButton.ButtonComponent);
      close.Down(openDiary);
      openDiary.Up(close);
    }

    protected override void OnActivityUpdated(IActivityDataViewModel activity) {
      base.OnActivityUpdated(activity);

      UpdateNavigation();
    }
  }
}
