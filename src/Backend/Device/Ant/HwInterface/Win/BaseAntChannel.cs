/*
 * Wraps one channel of an ANT device for subclasses. The constructor takes the channel that the
 * configuration names and subscribes to its responses. Each response is logged when debugging is
 * on, converted into an AntResponse and handed to the subclass's DoInvokeResponse. That method
 * forwards it to ChannelResponseEvent subscribers through SafeInvoke. Dispose unsubscribes, lets
 * the subclass tear down through DoDispose, and runs only once.
 */
using System;
using System.Runtime.CompilerServices;
using AiUnity.NLog.Core;
using ANT_Managed_Library;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Settings;
using static ANT_Managed_Library.ANT_ReferenceLibrary;

namespace Sydenor.Backend.Device.Ant.HwInterface.Win
{
    public abstract class BaseAntChannel : IDisposable
    {
        protected static readonly NLogger log = SydenorLogger.GetLogger();
        protected readonly ANT_Channel channel;
        /// <summary>
        /// Holds the subscribers of ChannelResponseEvent; the event's add and remove go straight to
        /// this field, and DoDispose clears it.
        /// </summary>
        protected WeakEvent<OnChannelResponseCallback> channelResponseEvent;

        public delegate void OnChannelResponseCallback(AntChannelId channelId, AntResponse response);

        public event OnChannelResponseCallback ChannelResponseEvent
        {
            add => channelResponseEvent += value;
            remove => channelResponseEvent -= value;
        }

        public ChannelConfiguration Config { get; }
        public bool IsDisposed { get; private set; }

        protected BaseAntChannel(ANT_Device device, ChannelConfiguration config)
        {
            Config = config;
            channel = device.getChannel(config.UserChannel);
            channel.channelResponse += ChannelResponse;
        }

        public void Dispose()
        {
            // A second call returns at once, so the channel is not closed or disposed twice.
            if (IsDisposed)
            {
                return;
            }

            // Detaching first stops further responses from reaching ChannelResponse while the
            // channel is being closed.
            channel.channelResponse -= ChannelResponse;
            DoDispose();
            // IsDisposed is set only after DoDispose returns, so if teardown throws, a later
            // Dispose runs it again.
            IsDisposed = true;
        }

        /// <summary>
        /// Overrides should call this last, because it drops all subscribers and closes and
        /// disposes the channel.
        /// </summary>
        protected virtual void DoDispose()
        {
            channelResponseEvent = null;
            if (channel != null)
            {
                channel.closeChannel();
                channel.Dispose();
            }
        }

        /// <summary>
        /// Runs for every response the library raises on this channel; the payload fields are
        /// copied into AntResponse, so subclasses and subscribers see only that type.
        /// </summary>
        private void ChannelResponse(ANT_Response response)
        {
            LogChannelResponse(response);
            DoInvokeResponse(new AntResponse(response.antChannel, response.timeReceived, response.responseID,
                response.messageContents));
        }

        /// <summary>
        /// Only logs. It returns at once unless Debug is on; otherwise it logs the message id and
        /// the payload in hex, then a readable name for channel events and for unknown message ids.
        /// </summary>
        private static void LogChannelResponse(ANT_Response response)
        {
            if (!Debug)
            {
                return;
            }

            log.Debug($"Channel response: {response.antChannel}, " +
                      $"{(ANTMessageID) response.responseID}, " + response.messageContents.ToHexString());

            // Failures inside the switch are caught and logged, so they do not stop the response
            // from being dispatched afterwards.
            try
            {
                switch ((ANTMessageID) response.responseID)
                {
                    case ANTMessageID.RESPONSE_EVENT_0x40:
                        switch (response.getChannelEventCode())
                        {
                            case ANTEventID.EVENT_TX_0x03:
                                log.Debug("Tx Send");
                                break;
                            case ANTEventID.EVENT_RX_SEARCH_TIMEOUT_0x01:
                                log.Debug("Search Timeout");
                                break;
                            case ANTEventID.EVENT_RX_FAIL_0x02:
                                log.Debug("Rx Fail");
                                break;
                            case ANTEventID.EVENT_TRANSFER_RX_FAILED_0x04:
                                log.Debug("Burst receive has failed");
                                break;
                            case ANTEventID.EVENT_TRANSFER_TX_COMPLETED_0x05:
                                log.Debug("Transfer Completed");
                                break;
                            case ANTEventID.EVENT_TRANSFER_TX_FAILED_0x06:
                                log.Debug("Transfer Failed");
                                break;
                            case ANTEventID.EVENT_CHANNEL_CLOSED_0x07:
                                log.Debug("Channel Closed");
                                break;
                            case ANTEventID.EVENT_RX_FAIL_GO_TO_SEARCH_0x08:
                                log.Debug("Go to Search");
                                break;
                            case ANTEventID.EVENT_CHANNEL_COLLISION_0x09:
                                log.Debug("Channel Collision");
                                break;
                            case ANTEventID.EVENT_TRANSFER_TX_START_0x0A:
                                log.Debug("Burst Started");
                                break;
                            default:
                                log.Debug("Unhandled Channel Event " + response.getChannelEventCode());
                                break;
                        }

                        break;

                    // Data messages are already covered by the hex dump above, so nothing more is
                    // logged for them.
                    case ANTMessageID.BROADCAST_DATA_0x4E:
                    case ANTMessageID.ACKNOWLEDGED_DATA_0x4F:
                    case ANTMessageID.BURST_DATA_0x50:
                    case ANTMessageID.EXT_BROADCAST_DATA_0x5D:
                    case ANTMessageID.EXT_ACKNOWLEDGED_DATA_0x5E:
                    case ANTMessageID.EXT_BURST_DATA_0x5F:
                        break;

                    default:
                        log.Debug("Unknown Message " + response.responseID);
                        break;
                }
            }
            catch (Exception e)
            {
                log.Debug("Channel response processing failed with exception: " + e.Message);
            }
        }

        protected abstract void DoInvokeResponse(AntResponse response);

        /// <summary>
        /// Passes the channel id and response as the callback arguments, together with the logger
        /// for ExceptionUtils.SafeInvoke.
        /// </summary>
        protected static void SafeInvoke(WeakEvent<OnChannelResponseCallback> callback, AntChannelId channelId,
            AntResponse response) => ExceptionUtils.SafeInvoke(callback, new object[] {channelId, response}, log);

        /// <summary>
        /// Only the ANT-adapter flag enables this logging, unlike HeartRateDevice, which also
        /// accepts the device-adapter flag.
        /// </summary>
        protected static bool Debug => log.IsDebugEnabled && AppConfig.DebugAntAdapter;
    }
}
