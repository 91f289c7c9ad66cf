/*
 * Keeps a SignalR hub connection to CompApp and relays data both ways. ConnectAsync,
 * DisconnectAsync and the private ReconnectAsync each run through their own OnlyOneTask wrapper. A
 * successful connect registers the incoming handlers and sends a handshake, and CompApp counts as
 * online once it sends its connection info. While CompApp is online, app state changes are queued
 * and sent one at a time as StateUpdate, ride data is sent as RideData, and incoming CompAppAction
 * calls become messages that are published only if the current app state allows them. Network,
 * token, pause and error events start disconnects and reconnects, and a clock scheduler retries
 * connecting until one succeeds.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using BestHTTP.Extensions;
using Caliburn.Micro;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models;
using Sydenor.Backend.Api;
using Sydenor.Backend.Common.Messages;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.NetworkChecking.Model;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.AppState.Models.Training;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using Sydenor.Utils.Threading;
using PeldaRia.Configurations;
using PeldaRia.Logging;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp
{
	public class CompAppHub : BaseSignalRHub,
		IRefreshable, IHandle<ApiAccessTokenChangedMessage>,
		IHandle<NetworkStatusChangedMessage>, IHandle<ApplicationPausedMessage>
	{
		/// <summary>
		/// Read from AppConfig on every access, so a change to the setting applies without
		/// recreating the hub.
		/// </summary>
		private static bool Debug => AppConfig.DebugSignalR;

		/// <summary>
		/// Period given to the clock scheduler that retries connecting.
		/// </summary>
		private const int ReconnectAttemptRepeatSeconds = 30;
		/// <summary>
		/// Short delay for a follow-up connection check after an unpause, a failed connect, a
		/// failed reconnect or an exception in pause handling.
		/// </summary>
		private const int CheckReconnectAfterUnpauseSeconds = 2;

		/// <summary>
		/// True only while ReconnectInternalAsync runs its disconnect and connect. During that time
		/// DisconnectInternalAsync keeps CompAppConnectionState and SetCompAppConnectionState
		/// ignores CompApp pushes.
		/// </summary>
		private bool isReconnecting = false;

		private readonly SchedulePolicyAsync reconnectScheduler;
		private readonly ISignalRAppStateProvider appStateProvider;
		private readonly IBuildConfig buildConfig;

		private readonly string appVersion;

		private readonly OnlyOneTask<bool> connectingTask;
		private readonly OnlyOneTask<bool> disconnectingTask;
		private readonly OnlyOneTask<bool> reconnectingTask;

		private static readonly NLogger Log = SydenorLogger.GetLogger();

		public int ProtocolVersion => 1;
		public SignalRStateType HubConnectionState => SignalRHubProvider.State;
		public bool HubConnected => HubConnectionState == SignalRStateType.Connected;

		/// <summary>
		/// These states count as a connect in progress, so ConnectInternalAsync and the unpause
		/// handling treat them like connected and start no new connect.
		/// </summary>
		public bool HubConnecting =>
			HubConnectionState == SignalRStateType.Authenticating ||
			HubConnectionState == SignalRStateType.Negotiating ||
			HubConnectionState == SignalRStateType.Reconnecting ||
			HubConnectionState == SignalRStateType.Redirected;

		/// <summary>
		/// Only CompAppConnectionInfo sets Connected. SetCompAppConnectionState sets Disconnected
		/// or NotRegistered, and a disconnect outside a reconnect resets it to Unknown.
		/// </summary>
		public CompAppState CompAppConnectionState { get; private set; }

		/// <summary>
		/// Gate for outgoing app state and ride data: the hub must be connected and CompApp must
		/// have sent its connection info.
		/// </summary>
		public bool ComAppOnline => HubConnected && CompAppConnectionState == CompAppState.Connected;

		/// <summary>
		/// Starts true so the first Connected network status can open the connection. Each
		/// successful connect and each disconnect clears it, and only a lost network status sets it
		/// again. While it is true, OnSignalRError schedules no retry.
		/// </summary>
		bool disconnectedByNetwork = true;
		/// <summary>
		/// Pending app states for CompApp, filled by OnAppStateChanged and drained in order by
		/// ProcessAppChangeStateQueue. It is cleared on disconnect, on a CompApp Disconnected push
		/// and whenever the hub reports Connected, so states from an earlier session are never
		/// sent.
		/// </summary>
		private readonly ConcurrentQueue<AppStateData> appChangeStateQueue =  new ConcurrentQueue<AppStateData>();
		/// <summary>
		/// Stops a second drain loop from starting while one is awaiting a send.
		/// </summary>
		private bool processingAppChangeStateQueue;

		public CompAppHub(ISignalRProvider signalRProvider,
			ISignalRAppStateProvider appStateProvider, IEventAggregator messenger,
			IBuildConfig buildConfig, string appVersion)
			: base(signalRProvider, messenger)
		{
			this.appVersion = appVersion;
			this.appStateProvider = appStateProvider;
			this.buildConfig = buildConfig;

			// Both handlers send nothing unless ComAppOnline, so events raised before a connection
			// are dropped.
			this.appStateProvider.RideDataChanged += OnRideChanged;
			this.appStateProvider.AppStateChanged += OnAppStateChanged;

			SignalRHubProvider.OnError += OnSignalRError;
			SignalRHubProvider.OnConnectionStateChange += OnHubConnectionStateChanged;

			// Connect, disconnect and reconnect each go through their own OnlyOneTask wrapper
			// around the matching internal method.
			connectingTask = new OnlyOneTask<bool>(ConnectInternalAsync);
			disconnectingTask = new OnlyOneTask<bool>(DisconnectInternalAsync);
			reconnectingTask = new OnlyOneTask<bool>(ReconnectInternalAsync);

			// Each run connects only if the hub is not connected. Success returns
			// SuccessfulStopScheduler and failure returns Failed.
			reconnectScheduler = SchedulePolicyFactory.ClockSchedulePolicyAsync(ReconnectAttemptRepeatSeconds,
				async (_) =>
				{
					if (Debug)
					{
						Log.Debug($"Reconnecting handler [HubState: {HubConnectionState}]");
					}
					var connected = HubConnected;
					if (!connected)
					{
						connected = await ConnectAsync();
					}

					if (connected)
					{
						Log.Info($"Reconnecting success [HubState: {HubConnectionState}]");
						return ScheduledActionResultFactory.SuccessfulStopScheduler;
					}
					else
					{
						Log.Warn($"Reconnecting failed [HubState: {HubConnectionState}]");
						return ScheduledActionResultFactory.Failed;
					}
				});
			// No run is pending at construction. Runs are requested later by ScheduleNextRun in
			// the failure, unpause and error paths.
			reconnectScheduler.ScheduleNotRun();
		}

		void IHandle<NetworkStatusChangedMessage>.Handle(NetworkStatusChangedMessage message)
		{
			if (Debug)
			{
				Log.Debug($"Network status change [HubState: {HubConnectionState}]");
			}
			// Any network status other than Connected tears the connection down.
			if (message.Status.Status != NetworkCheckingStatusType.Connected)
			{
				DisconnectAsync();
				// Set after the disconnect starts, because DisconnectInternalAsync clears this
				// flag. It marks the drop as caused by the network, so the next Connected status
				// reconnects.
				disconnectedByNetwork = true;
			}
			else if (!HubConnected && !HubConnecting && disconnectedByNetwork)
			{
				// Reconnects only when the hub is idle and the last drop came from the network,
				// not from a pause or an explicit disconnect.
				ConnectAsync();
			}
		}

		void IHandle<ApiAccessTokenChangedMessage>.Handle(ApiAccessTokenChangedMessage message)
		{
			// A non-empty new token while the hub is connected triggers a full disconnect and
			// connect.
			if (HubConnected &&
				!string.IsNullOrEmpty(message.AccessToken))
			{
				ReconnectAsync();
			}
		}

		public async void Handle(ApplicationPausedMessage message)
		{
			// Pause handling applies only to tvOS, iOS and Android builds; on other platforms the
			// connection is left as it is.
			if (!buildConfig.IsTvOs && !buildConfig.IsIOs && !buildConfig.IsAndroid)
			{
				return;
			}

			if (Debug)
			{
				Log.Debug($"Paused/Unpaused handling started for isPaused:{message.IsPaused} " +
					$"[HubState: {HubConnectionState}]");
			}

			try
			{
				if (message.IsPaused)
				{
					// Pending retries are cancelled first so the scheduler does not reconnect
					// while the app is paused.
					reconnectScheduler.ScheduleNotRun();
					await DisconnectAsync();
					return;
				}

				if (HubConnectionState == SignalRStateType.CloseInitiated || HubConnected || HubConnecting)
				{
					if (Debug)
					{
						Log.Debug("Unpaused handling: ComApp still CONNECTED or CONNECTING " +
							$"or close connection in progress, check status later [HubState: {HubConnectionState}]");
					}
					// there may be triggered disconnect event just after call Connect(), so we need to repeat test of state later,
					// when state of hub is already stable
					reconnectScheduler.ScheduleNextRun(CheckReconnectAfterUnpauseSeconds);
					return;
				}

				if (Debug)
				{
					Log.Debug("Unpaused handling: Try to reconnect " +
						$"[HubState: {HubConnectionState}]");
				}
				// With the hub idle after an unpause, the reconnect wrapper disconnects and then
				// connects. On failure a check runs again after 2 s.
				if (await ReconnectAsync())
				{
					Log.Info("Unpaused handling: Reconnect success " +
						$"[HubState: {HubConnectionState}]");
				}
				else
				{
					Log.Warn("Unpaused handling: Reconnect fail " +
						$"[HubState: {HubConnectionState}]");
					reconnectScheduler.ScheduleNextRun(CheckReconnectAfterUnpauseSeconds);
				}
			}
			catch (Exception e)
			{
				Log.Warn(e, $"Paused/Unpaused handling finished by ERROR for isPaused: {message.IsPaused} " +
					$"[HubState: {HubConnectionState}]");
				reconnectScheduler.ScheduleNextRun(CheckReconnectAfterUnpauseSeconds);
			}
		}

		/// <summary>
		/// A pending reconnect check runs when refresh calls this method.
		/// </summary>
		async Task IRefreshable.RefreshAsync()
		{
			await reconnectScheduler.RunIfScheduled(CancellationToken.None);
		}

		/// <summary>
		/// The result is also true when the hub was already connected or connecting, because
		/// ConnectInternalAsync returns early in those cases.
		/// </summary>
		public override async Task<bool> ConnectAsync()
		{
			return await connectingTask.GetOrInvokeAsync().ConfigureAwait(false);
		}

		public override async Task<bool> DisconnectAsync()
		{
			return await disconnectingTask.GetOrInvokeAsync().ConfigureAwait(false);
		}

		/// <summary>
		/// Handles CompApp status pushes. Unrecognised strings are ignored, and every push is
		/// ignored during a reconnect.
		/// </summary>
		internal void SetCompAppConnectionState(string data)
		{
			if (isReconnecting)
			{
				return;
			}
			switch (data)
			{
				case "Connected":
					// The handshake is resent without being awaited. The online state is set only
					// when CompAppConnectionInfo arrives.
					CompHandshakeAsync();
					break;
				case "Disconnected":
					PushConnectionMessage(CompAppState.Disconnected, null);
					CompAppConnectionState = CompAppState.Disconnected;
					// Drops any states still queued for the CompApp that has left.
					appChangeStateQueue.Clear();
					break;
				case "NotRegistered":
					PushConnectionMessage(CompAppState.NotRegistered, null);
					CompAppConnectionState = CompAppState.NotRegistered;
					break;
			}
		}

		/// <summary>
		/// Marks CompApp online first, so the state push below passes the ComAppOnline check.
		/// </summary>
		internal void CompAppConnectionInfo(string deviceName, string version, int protocol)
		{
			CompAppConnectionState = CompAppState.Connected;
			// Sends the current app state so a newly connected CompApp starts in sync.
			OnAppStateChanged(appStateProvider, new AppStateEventArgs(appStateProvider.AppState));
			PushConnectionMessage(CompAppState.Connected, new CompAppConnectionData
			{
				DeviceName = deviceName, Protocol = protocol, Version = version
			});
		}

		protected override void DoDisposeManaged()
		{
			// The disconnect is started but not awaited before the handlers are detached.
			DisconnectAsync();

			appStateProvider.AppStateChanged -= OnAppStateChanged;
			appStateProvider.RideDataChanged -= OnRideChanged;

			SignalRHubProvider.OnError -= OnSignalRError;
			SignalRHubProvider.OnConnectionStateChange -= OnHubConnectionStateChanged;

			base.DoDisposeManaged();
		}
		
		private async Task<bool> ConnectInternalAsync()
		{
			// Already connected or connecting counts as success, so callers start no second
			// connect.
			if (HubConnected || HubConnecting)
			{
				return true;
			}

			Log.Info($"Try to connected [HubState: {HubConnectionState}]");
			try
			{
				await SignalRHubProvider.ConnectAsync().ConfigureAwait(false);
				// Cleared only after the hub connects; a failed connect leaves the network flag as
				// it was.
				disconnectedByNetwork = false;
				// Incoming handlers are registered after each successful hub connect.
				RegisterIncomingCompAppData();
				// CompHandshakeAsync logs its own errors, so a failed handshake still returns
				// true.
				await CompHandshakeAsync().ConfigureAwait(false);
				// Once the hub is connected, pending retries are cancelled.
				reconnectScheduler.ScheduleNotRun();
				Log.Info($"Connected [HubState: {HubConnectionState}]");
				return true;
			}
			catch (Exception e)
			{
				Log.Warn(e, "SignalR connection to CompApp AR Hub error");
				// On failure the hub state is published with the exception message, a check is
				// scheduled in 2 s, and false is returned.
				messenger?.PublishOnCurrentThread(
					new CompAppHubConnectionChangeStateMessage(SignalRHubProvider.State, e.Message));

				reconnectScheduler.ScheduleNextRun(CheckReconnectAfterUnpauseSeconds);
			}

			return false;
		}

		private async Task<bool> DisconnectInternalAsync()
		{
			if (Debug)
			{
				Log.Debug($"Try to disconnected [HubState: {HubConnectionState}]");
			}
			try
			{
				// Every explicit disconnect clears the network flag; the network handler sets it
				// again after starting this.
				disconnectedByNetwork = false;

				if (!isReconnecting)
				{
					CompAppConnectionState = CompAppState.Unknown;
				}
				await SignalRHubProvider.DisconnectAsync().ConfigureAwait(false);
				// Cleared after the hub disconnects, so states queued during the disconnect are
				// dropped too.
				appChangeStateQueue.Clear();

				Log.Info($"disconnected [HubState: {HubConnectionState}]");
				return true;
			}
			catch (Exception e)
			{
				// On error the queue is not cleared and false is returned.
				Log.Warn(e, $"SignalR disconnection from CompApp AR Hub error [HubState: {HubConnectionState}]");
			}
			return false;
		}

		/// <summary>
		/// Private: only token changes and unpause handling request a reconnect.
		/// </summary>
		private async Task<bool> ReconnectAsync()
		{
			return await reconnectingTask.GetOrInvokeAsync().ConfigureAwait(false);
		}

		private async Task<bool> ReconnectInternalAsync()
		{
			if (Debug)
			{
				Log.Debug($"Try to reconnect [HubState: {HubConnectionState}]");
			}

			// The flag covers both steps, so the disconnect keeps CompAppConnectionState and
			// CompApp pushes during the gap are ignored.
			isReconnecting = true;
			await DisconnectAsync();
			// The result is the connect result alone; a failed disconnect does not stop the
			// connect.
			var result = await ConnectAsync();
			isReconnecting = false;

			Log.Info($"Reconnected [HubState: {HubConnectionState}]");
			return result;
		}

		/// <summary>
		/// Sends the device name, app version and ProtocolVersion as JSON. It sends nothing while
		/// the hub is down, because SendData returns early, and it logs errors instead of throwing.
		/// </summary>
		private async Task CompHandshakeAsync()
		{
			try
			{
				if (Debug)
				{
					Log.Debug($"Try to send handshake for: Device:" +
						$"{appStateProvider.DeviceName}, Version: {appVersion}, Protocol: {ProtocolVersion}");
				}
				await SendData("Handshake", SignalRJson.ToJson(
					new CompAppHandshakeData
					{
						DeviceName = appStateProvider.DeviceName,
						Version = appVersion,
						Protocol = ProtocolVersion
					}, null));
				if (Debug)
				{
					Log.Debug("CompApp handshake has been sent successfully.");
				}
			}
			catch (Exception e)
			{
				Log.Warn(e, $"SignalR Handshake failed, cause: {e.Message}");
			}
		}

		private async Task CompStateUpdateAsync(AppStateData appState)
		{
			// Checked again at send time, because CompApp may have gone offline while this state
			// waited in the queue.
			if (!ComAppOnline)
			{
				return;
			}
			try
			{
				// A null state is sent as an empty string rather than as JSON.
				string data = appState == null ? string.Empty : SignalRJson.ToJson(appState, null);
				await SendData("StateUpdate", data);
			}
			catch (Exception e)
			{
				Log.Warn(e, "Failed to send SignalR message with application state update");
			}
		}

		/// <summary>
		/// No online check here: OnRideChanged checks ComAppOnline before calling, and SendData
		/// still needs a connected hub.
		/// </summary>
		private async Task RideDataUpdateAsync(AppTrainingData rideData)
		{
			try
			{
				string data = rideData == null ? string.Empty : SignalRJson.ToJson(rideData, null);
				await SendData("RideData", data);
			}
			catch (Exception e)
			{
				Log.Warn(e, "Failed to send SignalR message with ride data update to CompApp.");
			}
		}

		private void RegisterIncomingCompAppData()
		{
			// Binds the four methods that CompApp calls on this side. Each handler logs only in
			// debug mode.
			SignalRHubProvider.On<string, string, int?>("CompAppConnectionInfo",
				(deviceName, version, protocol) =>
				{
					// A missing protocol number becomes 0.
					CompAppConnectionInfo(deviceName, version, protocol.GetValueOrDefault());
					if (Debug)
					{
						Log.Info("SignalR incoming action:Method-CompAppConnectionInfo;Data-deviceName" +
							$":{deviceName}, version:{version}, protocol:{protocol}");
					}
				});
			SignalRHubProvider.On<string>("CompAppConnectionState", (data) =>
			{
				SetCompAppConnectionState(data);
				if (Debug)
				{
					Log.Info($"SignalR incoming action:Method-CompAppConnectionState;Data-{data}");
				}
			});
			SignalRHubProvider.On<string, string>("CompAppAction", (action, data) =>
			{
				if (Debug)
				{
					Log.Info($"SignalR incoming action:Method-CompAppAction;Action-{action},Data-{data}");
				}
				try
				{
					// Null or unknown actions make the factory throw; they are logged here and not
					// passed on.
					var message = CompAppIncomingDataFactory.CreateMessage(action, data);
					ProcessMessage(message);
				}
				catch (Exception e)
				{
					Log.Warn(e, $"Unable to process incoming SignalR action message" +
						$" - action [{action}], msgData [{data}]");
				}
			});
			SignalRHubProvider.On<string>("CompAppStateUpdate", (appState) =>
			{
				// CompApp's state string is published as is, without parsing.
				messenger?.PublishOnCurrentThread(new CompAppStateUpdateMessage(appState));
				if (Debug)
				{
					Log.Info($"SignalR incoming action:Method-CompAppStateUpdate;Data-{appState}");
				}
			});
		}

		private void OnAppStateChanged(object sender, AppStateEventArgs appState)
		{
			if (!ComAppOnline)
			{
				return;
			}
			appChangeStateQueue.Enqueue(appState.AppState);
			// Not awaited; a drain loop starts only when none is running, and the running one also
			// sends what is added meanwhile.
			ProcessAppChangeStateQueue();
		}

		async Task ProcessAppChangeStateQueue()
		{
			// A loop that is already running will pick up the newly queued item, so this call
			// returns at once.
			if (processingAppChangeStateQueue)
			{
				return;
			}
			processingAppChangeStateQueue = true;
			// Sends one state at a time and awaits each send. For example, states A, B and C
			// queued quickly go out as A, then B, then C.
			while (true)
			{
				if (appChangeStateQueue == null || appChangeStateQueue.Count == 0)
				{
					break;
				}

				if (appChangeStateQueue.TryDequeue(out var appState))
				{
					await CompStateUpdateAsync(appState);
				}
			}
			processingAppChangeStateQueue = false;
		}

		private void OnRideChanged(object sender, RideDataEventArgs rideData)
		{
			if (ComAppOnline)
			{
				RideDataUpdateAsync(rideData.RideData);
			}
		}

		private void OnHubConnectionStateChanged()
		{
			// On every connect, states left over from before are dropped; the fresh state follows
			// CompAppConnectionInfo.
			if (HubConnected)
			{
				appChangeStateQueue.Clear();
			}
			else
			{
				// Any hub state other than Connected, including the connecting ones, is reported
				// to subscribers as CompApp disconnected.
				PushConnectionMessage(CompAppState.Disconnected, null);
			}
			messenger?.PublishOnCurrentThread(new CompAppHubConnectionChangeStateMessage(SignalRHubProvider.State));
		}

		private void OnSignalRError(string errMsg)
		{
			// A retry is scheduled only when the drop was not caused by the network; for network
			// drops the network handler reconnects when the network returns.
			if (!disconnectedByNetwork)
			{
				reconnectScheduler.ScheduleNextRun(-1);
			}
			Log.Warn($"SignalR AR Hub error {errMsg}.");
		}

		private async Task SendData(string method, params object[] data)
		{
			// Returns without sending or raising an error when the hub is not connected.
			if (!HubConnected)
			{
				return;
			}
			await SignalRHubProvider.SendAsync(method, data);
			if (Debug)
			{
				Log.Info($"SignalR outgoing event:Method-{method};Data-{string.Concat(data)}");
			}
		}

		private void PushConnectionMessage(CompAppState action, CompAppConnectionData data)
		{
			// Subscribers always receive a non-null data object.
			if (data == null)
			{
				data = new CompAppConnectionData();
			}
			messenger?.PublishOnCurrentThread(new CompAppConnectionMessage(action, data));
		}

		internal void ProcessMessage(CompAppActionMessage message)
		{
			// Start-session actions are accepted only when no ride is running. Otherwise the
			// current app state is resent to CompApp and the duplicate is logged.
			if (message.Action.IsStartTrainingSessionAction())
			{
				if (appStateProvider.AppState.State == AppStateType.NoRide)
				{
					messenger?.PublishOnCurrentThread(message);
				}
				else
				{
					ForceSendAppState();
					Log.Warn($"Duplicity start of {message.Action} from CompApp when current app state is in ride.");
				}
				return;
			}

			// Reached only for non-start actions. These are published only while the app state
			// equals the enum's default value; otherwise the state is resent and a warning logged.
			if (!message.Action.IsStartTrainingSessionAction() && appStateProvider.AppState.State ==
			    default(AppStateType))
			{
				messenger?.PublishOnCurrentThread(message);
				return;
			}
			ForceSendAppState();
			Log.Warn($"The incoming action message can not be processed because app state do not allow " +
			         $"to process this message. State [{appStateProvider.AppState.State}], action message type [{message.Action}]");
		}

		private void ForceSendAppState()
		{
			// Goes through the queue, so nothing is sent unless ComAppOnline.
			OnAppStateChanged(appStateProvider, new AppStateEventArgs((appStateProvider.AppState)));
		}
	}
}
