/*
 * Keeps up to EventMax upcoming events per event type and refreshes them from the API through a
 * CacheSync. The cache expires after five minutes, or after a debug span when AlwaysRefreshFromApi
 * is set. ReloadEvents checks or forces expiry, awaits a fresh load while signalling a waiting
 * state, and then asks UpcomingEventsViewBase to redraw. Race lists need synchronized server time,
 * which SyncTimeIfNeeded obtains from EventManager.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Event;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Dashboard.Event;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Dashboard.UpcomingEvents
{
  public class UpcomingEventViewController : ViewController
  {
    public const int WarmUpPeriod = 60;
    /// <summary>
    /// Maximum number of events requested from the API per type.
    /// </summary>
    public const int EventMax = 6;
    public const EventType DefaultEventType = EventType.Race;
    public Action<bool> WaitingStateChanged;
    private static readonly TimeSpan CacheExpirationSpan = AppConfig.AlwaysRefreshFromApi ? EventsDashboardViewController.DebugSyncSpan : TimeSpan.FromMinutes(5.0);
    /// <summary>
    /// Seeded with Race and GroupRide so that Events returns an empty list before the first load;
    /// any other type makes the indexer throw KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<EventType, List<EventData>> data = new Dictionary<EventType, List<EventData>>()
    {
      {
        EventType.Race,
        new List<EventData>()
      },
      {
        EventType.GroupRide,
        new List<EventData>()
      }
    };
    private CacheSync<EventType, List<EventData>> eventCache;
    private EventManager eventManager;
    private IUserManager userManager;
    private UpcomingEventsViewBase view;

    public List<EventData> Events(EventType type) => data[type];

    protected override void Awake()
    {
      base.Awake();
      eventManager = IoC.Get<EventManager>();
      userManager = IoC.Get<IUserManager>();
      view = GetComponent<UpcomingEventsViewBase>();
      // Events is passed as the source of current values and LoadEventsFromApi as the loader.
      eventCache = new CacheSync<EventType, List<EventData>>(new Func<EventType, List<EventData>>(Events), new Func<EventType, CancellationToken, Task<List<EventData>>>(LoadEventsFromApi), CacheExpirationSpan);
    }

    private async Task<List<EventData>> LoadEventsFromApi(EventType type, CancellationToken token)
    {
      try
      {
        DateTime? startFrom = new DateTime?();
        if (type == EventType.Race)
        {
          await SyncTimeIfNeeded(CancellationToken.None);
          // Races that started up to 90 minutes ago are still requested; for example, server time
          // 18:00 asks for events from 16:30.
          startFrom = new DateTime?(eventManager.ServerTimeUtc.Subtract(new TimeSpan(0, 90, 0)));
        }
        ApiEventFilter filter = ApiOnlineRaceStatusHelper.CreateUpcomingEventsFilter(type, userManager.GetSettings().SelectedSportProfile, true, startFrom, EventMax);
        List<EventData> source = await eventManager.GetEventsFromApi(filter, token);
        // A null response is stored as an empty list, so Events never returns null for a loaded
        // type.
        data[type] = source ?? new List<EventData>();
        return data[type];
      }
      catch (Exception ex)
      {
        log.Warn("Error when getting race list", ex);
        // On any failure, including a failed time sync, the stored list is left unchanged and an
        // empty list is returned.
        return new List<EventData>();
      }
    }

    public async Task ReloadEvents(
      EventType type,
      Action<bool> waiting,
      bool fresh = false,
      bool updateView = true)
    {
      if (fresh)
        eventCache.SetExpired(type);
      if (eventCache.IsExpired(type))
      {
        waiting?.Invoke(true);
        await eventCache.GetFreshAsync(type, CancellationToken.None);
        // If the view was destroyed or this component disabled during the load, the method exits
        // without clearing the waiting state or updating the view.
        if (!(!view.IsDestroyed() && isActiveAndEnabled))
          return;
        waiting?.Invoke(false);
        fresh = true;
      }
      // Without expiry or fresh, the view is not redrawn; with updateView false, data is loaded
      // but drawing is left to the caller.
      if (!(fresh & updateView))
        return;
      view.UpdateEvents(type);
    }

    private Task SyncTimeIfNeeded() => SyncTimeIfNeeded(CancellationToken.None);

    public DateTime GetServerTime()
    {
      // The sync is started but not awaited, so this returns the current server time at once, even
      // before a first sync completes.
      SyncTimeIfNeeded();
      return eventManager.ServerTimeUtc;
    }

    private async Task SyncTimeIfNeeded(CancellationToken cancellationToken)
    {
      if (eventManager.ServerTimeSynchronized)
        return;
      WaitingStateChanged?.Invoke(true);
      await eventManager.SynchronizeServerTimeAsync();
      // A cancellation here throws before the waiting indicator is cleared.
      cancellationToken.ThrowIfCancellationRequested();
      WaitingStateChanged?.Invoke(false);
      // Throws if synchronization did not succeed; the waiting indicator is already cleared.
      if (!eventManager.ServerTimeSynchronized)
        throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailed, "Server time not synchronized.", I18n.Other.Get("netMultiplayerConnectionFail"));
    }
  }
}
