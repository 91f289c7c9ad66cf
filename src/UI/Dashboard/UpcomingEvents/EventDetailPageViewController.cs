/*
 * Supplies EventDetailPageView with data and handles registration. SetEventData passes an event to
 * the view and fills in route length and climb, either from cached route detail or from a later
 * RouteDetailRefreshedMessage. It also fetches the background image URL asynchronously and posts
 * the result back on the captured synchronization context. RegisterEvent runs
 * CheckAndPerformRegisterAction, which registers through EventManager or an external URL when
 * needed and maps the outcome or any exception to a RegistrationResult. The view's
 * GetServerTimeUtc supplies the time for every timing check, and its WaitingStateChanged reports
 * progress.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Api;
using Sydenor.Backend.Common.Misc;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.UI.Dashboard.UpcomingEvents
{
  public class EventDetailPageViewController : ViewController, IHandle<RouteDetailRefreshedMessage>
  {
    private RouteManager routeManager;
    private EventDetailPageView view;
    private IUserManager userManager;
    private MiscApiManager miscApiManager;
    private EventManager eventManager;
    private DashboardScreenController dashboardScreenController;
    /// <summary>
    /// The event last passed to SetEventData; Handle uses it to filter route messages.
    /// </summary>
    private EventData eventData;

    public int UserId => userManager.GetUser().Id;

    private DashboardScreenController DashboardScreenController
    {
      get
      {
        // Looked up on first access and cached; a null result is looked up again on the next
        // access.
        if (dashboardScreenController == null)
          dashboardScreenController = GetComponentInParent<DashboardScreenController>();
        return dashboardScreenController;
      }
    }

    protected override void Awake()
    {
      base.Awake();
      routeManager = IoC.Get<RouteManager>();
      userManager = IoC.Get<IUserManager>();
      miscApiManager = IoC.Get<MiscApiManager>();
      eventManager = IoC.Get<EventManager>();
      // The view sits on the same GameObject and adds this controller in its own Awake.
      view = GetComponent<EventDetailPageView>();
    }

    public void SetEventData(EventData data)
    {
      eventData = data;
      view.SetEventData(data);
      // Route detail may not be loaded yet; in that case the route labels wait for Handle to
      // receive a refreshed detail.
      RouteDetailData routeDetail = routeManager.GetRouteDetail(eventData.RouteId);
      if (routeDetail != null)
        SetRouteInfo(routeDetail);
      // The continuation runs on the captured synchronization context, so the view is updated on
      // the thread that called SetEventData; faulted lookups and destroyed views are skipped.
      GetEventImageUrl(eventData).ContinueWith((System.Action<Task<string>>) (task =>
      {
        if (task.Exception != null || view.IsDestroyed())
          return;
        view.SetBackgroundImageUrl(task.Result);
      }), TaskScheduler.FromCurrentSynchronizationContext());
    }

    private void SetRouteInfo(RouteDetailData routeDetail)
    {
      // Ignores route messages that arrive after the view has been destroyed.
      if (view.IsDestroyed())
        return;
      UnitSystem unitSystem = userManager.GetUser().UnitSystem;
      view.SetRouteInfo(Units.FormatDistance(routeDetail.RouteInfo.Length, unitSystem), Units.FormatClimb(routeDetail.RouteInfo.Upclimb, unitSystem));
    }

    private async Task<string> GetEventImageUrl(EventData data)
    {
      // Returns the cached URL right away and sets needsRefresh when it must be fetched again;
      // that fetch cannot be cancelled.
      string url = miscApiManager.GetEventImageUrl(data.Id, data.Type, out bool needsRefresh);
      if (needsRefresh)
        url = await miscApiManager.GetEventImageUrlAsync(data.Id, data.Type, CancellationToken.None);
      return url;
    }

    public async Task<bool> RegisterEvent(EventData data)
    {
      if (data == null)
        return false;
      // Successful means the user registered while start was still well ahead. MayEnterEvent means
      // the event is entering or close to start, so the dashboard may also show the training
      // screen. PasswordRequired and Failed both give false.
      switch (await CheckAndPerformRegisterAction(data, ""))
      {
        case RegistrationResult.MayEnterEvent:
          await DashboardScreenController.CheckAndShowTrainingScreen(data);
          return true;
        case RegistrationResult.Successful:
          return true;
        default:
          return false;
      }
    }

    private async Task<RegistrationResult> CheckAndPerformRegisterAction(EventData selectedEvent, string password)
    {
      // Limits registration to 60 seconds; a timeout surfaces as OperationCanceledException and
      // maps to Failed.
      CancellationTokenSource cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(60.0));
      CancellationToken cancellationToken = cancellationTokenSource.Token;
      try
      {
        DateTime serverUtcTime = view.GetServerTimeUtc();
        // Not entering and 90 s or more to start means register only: 300 s ahead gives
        // Successful, while 45 s ahead or status Entering gives MayEnterEvent. Users who are
        // already registered skip the API call in both cases.
        if (selectedEvent.Status != EventStatus.Entering && selectedEvent.StartTimeUtc.Subtract(serverUtcTime).TotalSeconds >= 90.0)
        {
          if (!selectedEvent.IsUserRegistered(userManager.GetUser().Id))
            await RegisterToEvent(selectedEvent, cancellationToken, password);
          return RegistrationResult.Successful;
        }
        if (!selectedEvent.IsUserRegistered(userManager.GetUser().Id))
          await RegisterToEvent(selectedEvent, cancellationToken, password);
        return RegistrationResult.MayEnterEvent;
      }
      catch (PasswordRequiredException)
      {
        return RegistrationResult.PasswordRequired;
      }
      catch (EnterTrainingOrWatchException ex)
      {
        FlashMessageFactory.CreateError(ex.LocalizedDescription).Show();
        return RegistrationResult.Failed;
      }
      catch (OperationCanceledException)
      {
        return RegistrationResult.Failed;
      }
      catch (ApiErrorException ex)
      {
        FlashMessageFactory.CreateError(ex.Message).Show();
        return RegistrationResult.Failed;
      }
      catch (Exception ex)
      {
        // Unexpected errors are only logged; no message is shown.
        log.Warn(ex, "Online race action button error: " + ex.Message);
        return RegistrationResult.Failed;
      }
      finally
      {
        cancellationTokenSource?.Dispose();
        // Clears the waiting indicator on every exit, including failures that happen after
        // RegisterToEvent set it to true.
        view.WaitingStateChanged?.Invoke(false);
      }
    }

    private async Task RegisterToEvent(
      EventData selectedEvent,
      CancellationToken cancellationToken,
      string password = null)
    {
      // Late-start rule: server time 120 s past start with AllowedLateStartSeconds 60 throws,
      // while 30 s past start passes.
      if ((view.GetServerTimeUtc() - selectedEvent.StartTimeUtc).TotalSeconds > selectedEvent.AllowedLateStartSeconds)
        throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailed, string.Format("Late start not allowed {0} after race start", selectedEvent.AllowedLateStartSeconds), I18n.Dashboard.Get("onlineRaceLateStartNotAllowedErrorMessage"));
      if (selectedEvent.PasswordRequired && password == null)
        throw new PasswordRequiredException();
      if (selectedEvent.IsInAppRegistrationPossible())
      {
        view.WaitingStateChanged?.Invoke(true);
        await eventManager.Register(selectedEvent, password, cancellationToken);
        // Turns a token cancelled during registration into OperationCanceledException even when
        // Register returned normally.
        cancellationToken.ThrowIfCancellationRequested();
      }
      else
      {
        // External registration needs a browser; without one, a localized error is thrown instead
        // of opening the URL.
        if (!AppConfig.CanUseExternalBrowser)
          throw new EnterTrainingOrWatchException(FailReason.TvOsNoWeb, "Race " + selectedEvent.Name + " needs external registration, web not supported on tvOS", I18n.Dashboard.Get("tvOsOnlineRaceExternalRegistrationMessage", selectedEvent.Name));
        // Returns normally after opening the URL, so the caller reports Successful or
        // MayEnterEvent.
        UIUtils.OpenUrl(selectedEvent.ExternalRegistrationUrl);
      }
      view.WaitingStateChanged?.Invoke(false);
    }

    void IHandle<RouteDetailRefreshedMessage>.Handle(RouteDetailRefreshedMessage message)
    {
      // Because && binds before ||, this returns when the message has no detail, or when event
      // data is set and the route differs.
      if (eventData != null && message.RouteId != eventData.RouteId || message.RouteDetail == null)
        return;
      SetRouteInfo(message.RouteDetail);
    }

    /// <summary>
    /// Thrown by RegisterToEvent when the event needs a password and none was given; it maps to
    /// PasswordRequired.
    /// </summary>
    private class PasswordRequiredException : Exception
    {
    }

    private enum RegistrationResult
    {
      MayEnterEvent,
      Successful,
      PasswordRequired,
      Failed,
    }
  }
}
