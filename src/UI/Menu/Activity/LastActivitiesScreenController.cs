/*
 * Screen controller for the last-activities screen: it sets the crash-handler screen name and,
 * when the diary button is pressed, opens the training-diary URL once it has been fetched
 * asynchronously.
 */
using Caliburn.Micro;
using Sydenor.Backend.Api;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Menu.Activity {
  public class LastActivitiesScreenController : BaseScreenController {
    private MySydenorUris mySydenorUris;

    protected override void Awake() {
      base.Awake();
      SetCrashHandlerScreenName("last_activities");
      mySydenorUris = IoC.Get<MySydenorUris>();
    }

    public async void ShowTrainingDiary() {
      UIUtils.OpenUrl(await mySydenorUris.GetUrlForTrainingDiary());
    }
  }
}
