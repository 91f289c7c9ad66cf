/*
 * Drives one device over an ANT channel. It opens the channel through the hardware interface and
 * follows connection state from ANT state changes and channel events. Each incoming data message
 * is decoded into a page, the latest sample per attribute is stored, the page-request queue is
 * advanced, and the status may be raised to Connected. SendCommand refuses new work while
 * commandOnAir is set. That field is cleared by the write callback, by expiry in
 * InvalidateCommand, or by the subclass helpers. Subclasses add commands and attributes and
 * override ProcessPageValue and CheckConnectedState.
 */
#define NLOG_ALL

using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using AiUnity.NLog.Core;
using AiUnity.Common.InternalLog;
using AiUnity.NLog.Unity;
using Sydenor.Backend.Device.Ant.Extensions;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Ant.HwInterface.Extensions;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Commands.Extensions;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.Ant
{
	public abstract class AntDevice : BaseDevice
	{
		/// <summary>
		/// A queued page request with a retry budget. Processed reports whether the awaited page
		/// has arrived, and FailAction runs once the budget is used up.
		/// </summary>
		protected class RequestPageCommandWrapper
		{
			private AntDevice device { get; }
			private Command command { get; }
			private int retriesCount { get; }
			private bool mustBeConnected { get; }
			public Func<bool> Processed { get; }
			public Action FailAction { get; }
			public int RetriesLeft { get; private set; }

			public RequestPageCommandWrapper(AntDevice device, Command command, Func<bool> processed, Action failAction, int retriesCount, bool mustBeConnected = false)
			{
				this.command = command;
				this.retriesCount = retriesCount;
				this.mustBeConnected = mustBeConnected;
				this.device = device;
				Processed = processed;
				FailAction = failAction;
				RetriesLeft = retriesCount;
			}

			public bool CheckFailed()
			{
				return RetriesLeft <= 0;
			}

			/// <summary>
			/// Returns without using a retry while a connection is required and absent. Otherwise
			/// it takes one retry before sending, even if SendCommand then refuses, so with
			/// retriesCount 6 the sixth Send leaves 0 and CheckFailed becomes true.
			/// </summary>
			public void Send()
			{
				if (mustBeConnected && device.ConnectionStatus != DeviceConnectionStatus.Connected)
				{
					return;
				}

				RetriesLeft--;

				if (Debug)
				{
					command.GetTypedParam(out byte[] data);
					log.Debug(
						$"Requesting page {data?[6]} on {device.ChannelId}, retries left: {RetriesLeft} of {retriesCount}");
				}

				device.SendCommand(command);
			}
		}

		protected const int RequiredCommandRetriesCount = 6;
		private static readonly NLogger log = SydenorLogger.GetLogger();
		/// <summary>
		/// Latest sample per attribute; each RecordValue overwrites the previous one.
		/// </summary>
		private readonly Dictionary<SydenorAttribute, TrainingSample> values = new Dictionary<SydenorAttribute, TrainingSample>();
		/// <summary>
		/// Pending page requests, handled first in, first out; only one at a time is active through
		/// requestCommandProcessed.
		/// </summary>
		private readonly Queue<RequestPageCommandWrapper> pageRequestCommands = new Queue<RequestPageCommandWrapper>();
		/// <summary>
		/// Time of the last successful resistance write; NeedsSendResistance compares it against
		/// PreventIdleTimeSpan.
		/// </summary>
		private TimeSpan? lastResistanceSend;
		protected CommandWrapper commandOnAir;
		private readonly IAntHwInterface hwInterface;
		/// <summary>
		/// Set by any data message and cleared whenever status leaves Connected, so reconnecting
		/// needs fresh data.
		/// </summary>
		private bool receivingData;
		/// <summary>
		/// The page request being retried; it stays across messages until it is processed or has
		/// failed.
		/// </summary>
		private RequestPageCommandWrapper requestCommandProcessed;
		protected CommandType supportedCommands;

		private static bool Debug => log.IsDebugEnabled &&
		                             (AppConfig.DebugDeviceAdapter || AppConfig.DebugAntAdapter);

		private static bool Info => log.IsInfoEnabled;


		/// <summary>
		/// Resistance is re-sent once this long has passed since the last successful send, even if
		/// the value is unchanged.
		/// </summary>
		protected virtual TimeSpan PreventIdleTimeSpan => TimeSpan.FromSeconds(3);

		protected ulong ReceivedMessageCount { get; private set; }

		/// <summary>
		/// Tries to connect at once; if ANT is not Ready yet, the connection waits for
		/// AntStateChanged to report Ready.
		/// </summary>
		protected AntDevice(DeviceInfo info, IDeviceEnvironment settings, IAntHwInterface hwInterface,
			IEventAggregator messenger = null) : base(info, settings, messenger)
		{
			if (info?.Address == null)
			{
				throw new ArgumentNullException("info", "Device info and it's address can not be null when creating ANT device.");
			}

			this.hwInterface = hwInterface ?? throw new ArgumentNullException("hwInterface");

			ChannelId = hwInterface.GetChannelId(info.Address) ??
			            throw new Exception($"Unable to create channel from {info}");

			hwInterface.AntStateChangedEvent += AntStateChanged;
			hwInterface.ChannelResponseEvent += ChannelResponse;

			supportedCommands |= CommandType.RequestAntPage;
			// The device number serves as the serial until a product information page supplies
			// one.
			DeviceHwData.Serial = ChannelId.DeviceNumber.ToString();

			ConnectToChannelIfPossible();
			if (Debug) log.Debug($"{ChannelId} device created");
		}

		protected AntChannelId ChannelId { get; }

		private ChannelConfiguration channelConfiguration { get; set; }

		public override IEnumerable<TrainingSample> CurrentValues => SupportedAttributes.Select(CurrentValue).Where(x => x != null);

		public override TrainingSample CurrentValue(SydenorAttribute attribute) => values.GetValueOrDefault(attribute);

		public override CommandType SupportedCommands => supportedCommands;


		/// <summary>
		/// Does nothing if already Disconnected or Released; otherwise it sets status before
		/// releasing the channel.
		/// </summary>
		protected void Disconnect()
		{
			if (ConnectionStatus == DeviceConnectionStatus.Disconnected ||
			    ConnectionStatus == DeviceConnectionStatus.Released)
			{
				return;
			}

			ConnectionStatus = DeviceConnectionStatus.Disconnected;
			hwInterface.ReleaseChannel(channelConfiguration);
		}

		/// <summary>
		/// Unsubscribes first so no events arrive during teardown. Disconnect must run before
		/// base.Release, because Disconnect returns early once status is Released.
		/// </summary>
		protected internal override void Release()
		{
			hwInterface.AntStateChangedEvent -= AntStateChanged;
			hwInterface.ChannelResponseEvent -= ChannelResponse;
			pageRequestCommands.Clear();
			requestCommandProcessed = null;
			Disconnect();
			base.Release();
		}

		public override DeviceConnectionStatus ConnectionStatus
		{
			get => base.ConnectionStatus;
			// Repeated values are ignored and Released is final; any non-Connected value drops
			// receivingData.
			protected set
			{
				if (base.ConnectionStatus == value)
				{
					return;
				}

				if (base.ConnectionStatus == DeviceConnectionStatus.Released)
				{
					return;
				}

				base.ConnectionStatus = value;
				if (value != DeviceConnectionStatus.Connected)
				{
					receivingData = false;
				}
			}
		}

		/// <summary>
		/// Expires a stale commandOnAir first, so an expired command does not block the check.
		/// While not Connected, only page requests pass, and only if data is already arriving, for
		/// example when a subclass's CheckConnectedState still returns false.
		/// </summary>
		protected bool CheckDeviceCanSendCommand(Command command)
		{
			var type = command.Type;
			InvalidateCommand();

			if (ConnectionStatus != DeviceConnectionStatus.Connected)
			{
				if (!receivingData || command.Type != CommandType.RequestAntPage)
				{
                    log.Warn($"Trying to send command {type}, device not ready. " +
                             $"Channel: {channelConfiguration?.ToLogString()} State: {ConnectionStatus}");
					return false;
				}
			}

			if (!SupportsCommands(type))
			{
                log.Warn($"Trying to send command {type}, command not supported. " +
                         $"Channel: {channelConfiguration?.ToLogString()} Supported commands: {SupportedCommands.ToLogString()}");
				return false;
			}

			if (commandOnAir != null)
			{
                if (Debug) log.Debug($"Trying to send command {type}, another command is being sent right now. " +
                         $"Channel: {channelConfiguration?.ToLogString()}");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Here only RequestAntPage is sent; any other type that passes the checks returns false.
		/// </summary>
		public override bool SendCommand(Command command)
		{
			if (!CheckDeviceCanSendCommand(command))
			{
				return false;
			}

			return command.Type == CommandType.RequestAntPage && SendRequestPage(command);
		}

		/// <summary>
		/// An attribute not yet supported is warned about once and appended to DeviceInfo, so it is
		/// reported from then on. The sample is stamped with Clock.Now, stored, and announced
		/// through sampleChanged.
		/// </summary>
		protected void RecordValue(SydenorAttribute type, double value)
		{
			if (!SupportedAttributes.Contains(type))
			{
				log.Once(channelConfiguration, type, "RecordValue")?.Warn(
					$"Attribute {type} not registered to record value.\n{channelConfiguration}");

				DeviceInfo = new DeviceInfo.DeviceInfoBuilder(DeviceInfo.Interface, ChannelId)
					.Name(DeviceInfo.Name)
					.Manufacturer(DeviceInfo.Manufacturer)
					.AddAttributes(DeviceInfo.SupportedAttributes.Append(type))
					.AddSourceTypes(DeviceInfo.SupportedSourceTypes)
					.Build();
			}

			var sample = new TrainingSample(type, value, Clock.Now);
			values[type] = sample;
			sampleChanged?.Call(this, sample);
		}

		/// <summary>
		/// Only the two common pages are handled here; any other ANT+ page that reaches this base
		/// method is logged once per page and device type as unknown.
		/// </summary>
		protected virtual void ProcessPageValue(BasePageValue pageValue)
		{
			switch (pageValue)
			{
				case ManufacturerIdentificationPageValue manufacturerValue:
					DeviceHwData.Manufacturer = manufacturerValue.Manufacturer();
					DeviceHwData.Model = manufacturerValue.Model();
					DeviceHwData.HwRevision = manufacturerValue.HwRevision();
					// Rebuilds DeviceInfo with a name composed from model, manufacturer and device
					// number, keeping the attributes and source types.
					DeviceInfo = new DeviceInfo.DeviceInfoBuilder(DeviceInfo.Interface, ChannelId)
						.Name(AntDeviceInfoHelper.ComposeName(DeviceHwData.Model, DeviceHwData.Manufacturer, ChannelId.DeviceNumber))
						.Manufacturer(DeviceHwData.Manufacturer)
						.AddAttributes(DeviceInfo.SupportedAttributes)
						.AddSourceTypes(DeviceInfo.SupportedSourceTypes)
						.Build();
					break;
				case ProductInformationPageValue productValue:
					// "---" marks a product page without a serial number.
					DeviceHwData.Serial = productValue.SerialNumber.HasValue ? productValue.SerialNumber.ToString() : "---";
					DeviceHwData.SwRevision = productValue.SwRevision;
					break;
				case BaseAntPlusPageValue value:
					log.Once("UnknownAntPlusPage", value.Page, ChannelId.DeviceTypeId)
						?.Warn(
							$"Unknown page: {value.Page}, {ChannelId}, {pageValue.RawData.ToHexString()}");
					break;
				default:
					log.Warn("Unknown page: " + pageValue.RawData.ToHexString());
					break;
			}
		}


		/// <summary>
		/// By default any received data counts as connected; subclasses may require more.
		/// </summary>
		protected virtual bool CheckConnectedState()
		{
			return receivingData;
		}

		/// <summary>
		/// commandOnAir is set with a timestamp before sending, so it blocks other commands until
		/// the write callback or expiry clears it.
		/// </summary>
		protected bool ProcessBasicCommand<TBaseParam>(Command command, Func<TBaseParam> createParamFunction, Func<Command, TBaseParam, bool> sendFunction)
			where TBaseParam : BaseParams
		{
			var op = createParamFunction();
			commandOnAir = new CommandWrapper(command, Clock.Now, op);

			return sendFunction.Invoke(command, op);
		}

		protected bool ProcessBasicCommand<TCommandParam, TBaseParam>(Command command, Func<TCommandParam, TBaseParam> createParamFunction, Func<Command, TBaseParam, bool> sendFunction)
			where TBaseParam : BaseParams
		{
			if (command.GetTypedParam(out TCommandParam param))
			{
				var op = createParamFunction.Invoke(param);
				commandOnAir = new CommandWrapper(command, Clock.Now, op);

				return sendFunction.Invoke(command, op);
			}

			// On a parameter type mismatch, commandOnAir is left untouched and false is returned.
			WarnCommandParamMismatch(command, typeof(TCommandParam));
			return false;
		}

		/// <summary>
		/// True when there is no current value, nothing has been sent yet, the idle span has
		/// passed, or the value differs. With 3 s, a last send at 10 s and the same value gives
		/// false at 12 s and true at 13.5 s.
		/// </summary>
		protected bool NeedsSendResistance<T> (T actual, T newValue)
			where T :class
		{
			return actual == null || !lastResistanceSend.HasValue || Clock.Now - lastResistanceSend > PreventIdleTimeSpan ||
			       !Equals(actual, newValue);
		}

		/// <summary>
		/// Only a successful write updates the timestamp, so a failed write is sent again on the
		/// next check.
		/// </summary>
		protected bool WriteControlResistance(byte[] packetData, WriteDataCallback callback = null)
		{
			return WriteData(packetData, (source, config, success) =>
			{
				if (success)
					lastResistanceSend = Clock.Now;
				callback?.Invoke(source, config, success);
			});
		}

		protected void AddPageRequestCommand(RequestPageCommandWrapper cmd)
		{
			pageRequestCommands.Enqueue(cmd);
		}

		protected CommandWrapper GetAndRemoveCommand()
		{
			var retVal = commandOnAir;
			commandOnAir = null;
			return retVal;
		}

		protected void RemoveAndInvokeCommandSuccess(Command command)
		{
			commandOnAir = null;
			command.InvokeSuccessAction();
		}

		protected void RemoveAndInvokeCommandSuccess<TParamType>(Command command, TParamType response)
		{
			commandOnAir = null;
			command.InvokeSuccessAction(response);
		}

		/// <summary>
		/// The payload must be a byte array; success here means the packet was written, not that
		/// the page arrived.
		/// </summary>
		private bool SendRequestPage(Command command)
		{
			if (command.GetTypedParam(out byte[] param))
			{
				commandOnAir = new CommandWrapper(command, Clock.Now);
				if (Debug) log.Debug("Request page: 0x" + param.ToHexString());
				return WriteData(param, (source, config, success) =>
				{
					if (success)
					{
						command.InvokeSuccessAction();
					}
					else
					{
						command.InvokeAction(CommandResponseCode.OperationFailed, null);
					}
				});
			}

			WarnCommandParamMismatch(command, typeof(byte[]));
			return false;
		}

		/// <summary>
		/// The wrapper clears commandOnAir before the caller's callback runs, on success and on
		/// failure, so that callback can already send the next command.
		/// </summary>
		protected bool WriteData(byte[] packetData, WriteDataCallback callback = null)
		{
			return hwInterface.WriteData(channelConfiguration, packetData, (source, channelId, success) =>
			{
				commandOnAir = null;
				callback?.Invoke(source, channelId, success);
			});
		}

		/// <summary>
		/// Any state outside the four handled ones throws.
		/// </summary>
		private void AntStateChanged(IAntHwInterface sender, AntState state)
		{
			if (Debug) log.Debug($"ANT state changed: {state}");
			switch (state)
			{
				case AntState.Unavailable:
				case AntState.NotReady:
					Disconnect();
					break;
				case AntState.Ready:
					ConnectToChannelIfPossible();
					break;
				case AntState.ReadyNoChannelAvailable:
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(state), state, null);
			}
		}

		/// <summary>
		/// Events arriving before a channel configuration exists, or belonging to another channel,
		/// are ignored.
		/// </summary>
		private void ChannelResponse(IAntHwInterface sender, AntChannelId channelId, AntResponse response)
		{
			if (channelConfiguration == null)
			{
				return;
			}

			if (!channelConfiguration.ChannelId.Equals(channelId))
			{
				return;
			}
			
			switch (response.ResponseId)
			{
				case AntMessageId.ResponseEvent0X40:
					switch (response.GetChannelEventCode())
					{
						// ConnectToChannelIfPossible reopens the channel only if ANT is Ready;
						// Disconnect has just set the status it needs.
						case AntEventId.EventChannelClosed0X07:
							if (Debug) log.Debug("Channel Closed");
							Disconnect();
							ConnectToChannelIfPossible();
							break;
						case AntEventId.EventRxSearchTimeout0X01:
							if (Debug) log.Debug("Search Timeout");
							break;
						case AntEventId.EventRxFailGoToSearch0X08:
							if (Debug) log.Debug("Go to Search");
							// Dropping back to Connecting also clears receivingData, so Connected
							// is set again only after new data.
							ConnectionStatus = DeviceConnectionStatus.Connecting;
							break;
					}

					break;
				case AntMessageId.AcknowledgedDataMessage0X4F:
				case AntMessageId.BroadcastDataMessage0X4E:
				case AntMessageId.BurstDataMessage0X50:
				case AntMessageId.ExtendedBroadcastDataMessage0X5D:
				case AntMessageId.ExtendedAcknowledgedDataMessage0X5E:
				case AntMessageId.ExtendedBurstDataMessage0X5F:
					DataReceived(channelId, response.GetData());
					break;

			}
		}

		/// <summary>
		/// A page that fails to parse with an ArgumentException is logged once and not rethrown, so
		/// page requests and status still advance.
		/// </summary>
		private void DataReceived(AntChannelId channelId, byte[] response)
		{
			receivingData = true;
			ReceivedMessageCount++;
			try
			{
				var value = AntPlusPageFactory.ParsePage(channelId.DeviceTypeId, response);
				if (value != null) ProcessPageValue(value);
			}
			catch (ArgumentException exception)
			{
				log.OncePerApp("AntPlusPageFactory", exception.Message, DeviceInfo.Address, DeviceHwData.Manufacturer)?.Warn(
					exception, $"Device {DeviceInfo.Address}, {DeviceHwData.Manufacturer}: {exception.Message}, {response.ToHexString()}");
			}

			ProcessRequestPageCommands();
			CheckAndSetConnectionStatus();
		}

		/// <summary>
		/// Skips entries that are processed or out of retries, then stops after sending one or when
		/// a command is on air. For a queue of A (processed), B (no retries) and C: A is dropped,
		/// B's FailAction runs, and C becomes current and is sent. C is checked again on the next
		/// data message.
		/// </summary>
		private void ProcessRequestPageCommands()
		{
			while (true)
			{
				var cmd = requestCommandProcessed ?? (pageRequestCommands.Any() ? pageRequestCommands.Dequeue() : null);
				if (cmd == null)
				{
					break;
				}

				if (cmd.Processed())
				{
					requestCommandProcessed = null;
					continue;
				}

				if (cmd.CheckFailed())
				{
					cmd.FailAction?.Invoke();
					requestCommandProcessed = null;
					continue;
				}

				requestCommandProcessed = cmd;
				// Expires a stale command so it cannot block the page request forever.
				InvalidateCommand();
				if (commandOnAir != null)
				{
					break;
				}

				cmd.Send();
				break;
			}
		}

		private void CheckAndSetConnectionStatus()
		{
			if (CheckConnectedState())
			{
				ConnectionStatus = DeviceConnectionStatus.Connected;
			}
		}

		/// <summary>
		/// Acts only when ANT is Ready and status is Disconnected; this also stops duplicate
		/// connects from events that overlap.
		/// </summary>
		private void ConnectToChannelIfPossible()
		{
			if (!hwInterface.AntState.Equals(AntState.Ready) ||
			    ConnectionStatus != DeviceConnectionStatus.Disconnected)
			{
				return;
			}

			ConnectionStatus = DeviceConnectionStatus.Connecting;
			channelConfiguration = hwInterface.ConnectChannel(ChannelId, ChannelConnectedAction);
		}

		/// <summary>
		/// A null channel id means the connect failed, so status goes back to Disconnected and
		/// connecting is retried. A mismatched id is logged and left Disconnected without a retry.
		/// On success the status stays Connecting until data arrives.
		/// </summary>
		private void ChannelConnectedAction(IAntHwInterface source, AntChannelId channelId)
		{
			if (ConnectionStatus == DeviceConnectionStatus.Released)
			{
				return;
			}

			if (channelId == null)
			{
				ConnectionStatus = DeviceConnectionStatus.Disconnected;
				ConnectToChannelIfPossible();
				return;
			}

			if (!Equals(channelId, ChannelId))
			{
				log.Warn(
					$"Wrong {nameof(ChannelConnectedAction)} callback peripheral: {channelId}, " +
					$"this: {ChannelId}");
				ConnectionStatus = DeviceConnectionStatus.Disconnected;
				return;
			}

			if (Debug)
			{
				log.Debug($"{ChannelId} connected: {channelId}");
			}
		}

		private void WarnCommandParamMismatch(Command command, Type expectedParamType)
		{
			log.OncePerApp(channelConfiguration.ChannelId, command.Type, expectedParamType, "mismatch")?.Warn(
				$"Command {command.Type} parameter type mismatch, " +
				$"expected {expectedParamType} got {command.Parameters.GetType()}\n{channelConfiguration.ToLogString()}");
		}

		/// <summary>
		/// The wrapper decides whether the command has expired; an expired command is cleared so
		/// new commands can be sent.
		/// </summary>
		private void InvalidateCommand()
		{
			if (commandOnAir == null)
			{
				return;
			}

			if (commandOnAir.CheckInvalidateAndInvoke())
			{
				if (Debug) log.Debug($"Command {commandOnAir.Command.Type} started on {this} has expired.");
				commandOnAir = null;
			}
		}
	}
}
