/*
 * Feeds a list view with rows for activities that are stored locally and not yet uploaded, and
 * lets each row be uploaded again or deleted. It works with either of two activity managers
 * resolved from IoC, preferring IActivityManager when both exist, and wraps each record in an
 * adapter so rows only see IActivityDataViewModel. The activities field drives both row count and
 * row content. LoadActivities replaces that list and reloads the whole view, while the three
 * message handlers either redraw one row in place or reload everything. ActivitiesUpdated and
 * ActivityUpdated on the view pass these changes on to the owning screen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Utils;
using Sydenor.UI.Activity;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Menu.Activity {
  public class ActivitiesListViewController : ViewController, IListViewDataSource,
    IHandle<ActivityImportRefreshedMessage>, IHandle<ActivitySendRefreshedMessage>,
    IHandle<ActivityUploadStatusMessage> {
    /// <summary>
    /// Views created in GetItem are tagged with this key so GetRecycledItem can hand them back for
    /// later rows.
    /// </summary>
    private const string ListItemRecycleId = "ActivityView";

    private ActivitiesListView view;
    private IActivityManager activityManagerOld;
    private ActivityManagerNew activityManagerNew;

    /// <summary>
    /// A row index in the list view is an index into this list; it starts empty, so the list shows
    /// zero rows until LoadActivities runs.
    /// </summary>
    private List<IActivityDataViewModel> activities = new List<IActivityDataViewModel>();


    protected override void Awake() {
      base.Awake();

      view = GetComponent<ActivitiesListView>();
      activityManagerOld = IoC.Get<IActivityManager>();
      activityManagerNew = IoC.Get<ActivityManagerNew>();
    }

    protected override void Start() {
      base.Start();
      LoadActivities();
    }

    /// <summary>
    /// Rebuilds activities from whichever manager is present, with activityManagerOld taking
    /// priority. If neither resolved, the error is logged and the previous list is kept, but the
    /// view is still reloaded and listeners are told, so a still-empty list makes the screen show
    /// its no-activities panel.
    /// </summary>
    private void LoadActivities() {
      if(activityManagerOld != null) {
        activities = activityManagerOld.GetAllNotImported()
          .Select(a => new ActivityDataToIActivityDataViewModelAdapter(a))
          .Cast<IActivityDataViewModel>()
          .ToList();
      } else if(activityManagerNew != null) {
        activities = activityManagerNew.GetLocalActivities()
          .Select(a => new ActivityDataNewToIActivityDataViewModelAdapter(a))
          .Cast<IActivityDataViewModel>()
          .ToList();
      } else {
        log.Error("No instance of activity manager available");
      }

      // The reload has to follow the list swap so that GetRowCount and GetItem read the new list.
      view.ReloadData();
      view.ActivitiesUpdated?.Invoke(activities);
    }

    public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy) {
      autoDestroy = true;
      return null;
    }

    public float GetHeaderHeight(UIListView listView, int section) {
      return 0;
    }

    /// <summary>
    /// Binds the row at this index to a recycled ActivityView or a new one. Backgrounds alternate:
    /// row 0 gets Black25, row 1 Clear, row 2 Black25 again.
    /// </summary>
    public UIListViewItem GetItem(UIListView listView, int section, int row) {
      if(listView.IsDestroyed()) {
        return null;
      }

      var activity = activities[row];

      var activityView = (ActivityView)listView.GetRecycledItem(ListItemRecycleId);

      if(activityView == null) {
        activityView = UIRect.Create<ActivityView>(listView.transform);
        activityView.RecycleId = ListItemRecycleId;
      }

      activityView.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;
      // A recycled view still carries the listeners of the row it showed before; clearing them
      // first keeps a click from acting on that earlier activity.
      activityView.UploadAgainButton.OnClick.RemoveAllListeners();
      activityView.UploadAgainButton.OnClick.AddListener(() => { ReUploadActivity(activity.ActivityData); });

      activityView.DeleteButton.OnClick.RemoveAllListeners();
      // After a delete the list is rebuilt, so the row disappears and the screen learns whether
      // the list is now empty.
      activityView.DeleteButton.OnClick.AddListener(() => {
        DeleteActivity(activity.ActivityData);
        LoadActivities();
      });

      UpdateView(activityView, activity);

      return activityView;
    }

    /// <summary>
    /// Dispatches to the manager whose data type matches: old data goes through StartImport, new
    /// data through UploadActivity with no cancellation. If the manager present does not match the
    /// data type, the call falls through to the error log and nothing is sent.
    /// </summary>
    private void ReUploadActivity(IActivityData activityData) {
      if(activityManagerOld != null) {
        if(activityData is ActivityData activityDataOld) {
          activityManagerOld.StartImport(activityDataOld);
          return;
        }
      }

      if(activityManagerNew != null) {
        if(activityData is ActivityDataNew activityDataNew) {
          activityManagerNew.UploadActivity(activityDataNew, CancellationToken.None);
          return;
        }
      }

      log.Error("Mismatch between activity manager type and activity data view model");
    }

    private void DeleteActivity(IActivityData activityData) {
      if(activityManagerOld != null) {
        if(activityData is ActivityData activityDataOld) {
          activityManagerOld.DeleteActivity(activityDataOld);
          return;
        }
      }

      if(activityManagerNew != null) {
        if(activityData is ActivityDataNew activityDataNew) {
          activityManagerNew.Delete(activityDataNew);
          return;
        }
      }

      log.Error("Mismatch between activity manager type and activity data view model");
    }

    public float GetItemHeight(UIListView listView, int section, int row) {
      return ActivityView.ViewHeight;
    }

    public int GetRowCount(UIListView listView, int section) {
      return activities.Count;
    }

    public int GetSectionCount(UIListView listView) {
      return 1;
    }

    /// <summary>
    /// Refreshes a row only while it is visible as an ActivityView; off-screen rows are rebound by
    /// GetItem when they scroll in.
    /// </summary>
    public void UpdateItem(UIListView listView, int section, int row) {
      if(listView.IsDestroyed()) {
        return;
      }

      if((listView.GetVisibleItem(new ListViewPath(section, row)) is ActivityView activityView)) {
        var activity = activities[row];
        UpdateView(activityView, activity);
      }
    }

    /// <summary>
    /// Finds the row by local id and ignores messages for activities not in the list. Only
    /// old-style ActivityData has the new Import value copied in; for new-style data nothing is
    /// redrawn.
    /// </summary>
    void IHandle<ActivityImportRefreshedMessage>.Handle(ActivityImportRefreshedMessage message) {
      var index = activities.FindIndex(a => a.LocalId == message.LocalId.FromLong());
      if(index == -1) {
        return;
      }

      var viewModel = activities[index];
      if(viewModel.ActivityData is ActivityData viewModelActivityData) {
        viewModelActivityData.Import = message.Import;
        view.UpdateItem(new ListViewPath(0, index));
        view.ActivityUpdated?.Invoke(viewModel);
      }
    }

    void IHandle<ActivitySendRefreshedMessage>.Handle(ActivitySendRefreshedMessage message) {
      var index = activities.FindIndex(a => a.LocalId == message.LocalId.FromLong());
      if(index == -1) {
        return;
      }

      var viewModel = activities[index];
      // Nothing is copied here; the row is redrawn from the view model as it stands, and the
      // screen is notified so the desktop screen can rebuild its navigation.
      view.UpdateItem(new ListViewPath(0, index));
      view.ActivityUpdated?.Invoke(viewModel);
    }

    /// <summary>
    /// Any upload status change reloads the full list rather than one row, so added or removed
    /// activities show up too.
    /// </summary>
    void IHandle<ActivityUploadStatusMessage>.Handle(ActivityUploadStatusMessage message) {
      LoadActivities();
    }

    /// <summary>
    /// Does nothing when the controller has no list view. The shown state is Sending whenever the
    /// manager reports the activity in flight, and the stored SendState otherwise. For example, an
    /// Error activity being sent again shows as Sending with its buttons hidden.
    /// </summary>
    private void UpdateView(ActivityView activityView, IActivityDataViewModel activity) {
      if(view == null) {
        return;
      }
      activityView.SetName(activity.Title);
      activityView.SetDate(activity.StartTimeUtc);
      activityView.SetImportState(activity.SendState);
      activityView.SetImportState(
        IsSending(activity) ? ActivitySendState.Sending : activity.SendState
      );
    }

    /// <summary>
    /// Asks the manager that matches the data type, checking the new manager first; on a mismatch
    /// it logs and reports not sending.
    /// </summary>
    private bool IsSending(IActivityDataViewModel activityDataViewModel) {
      if(activityManagerNew != null) {
        if(activityDataViewModel.ActivityData is ActivityDataNew activityDataNew) {
          return activityManagerNew.IsActivitySending(activityDataNew.LocalId);
        }
      }

      if(activityManagerOld != null) {
        if(activityDataViewModel.ActivityData is ActivityData activityDataOld) {
          return activityManagerOld.IsSending(activityDataOld.LocalId);
        }
      }

      log.Error("Mismatch between activity manager type and activity data view model");
      return false;
    }
  }
}
