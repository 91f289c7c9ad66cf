/*
 * Turns incoming deep link strings into messages for the rest of the app. The receiver's event and
 * its LastReceivedDeepLink feed a single PendingDeepLink slot, filtered by the resolver's scheme
 * check. ExternalDeepLinkReceived announces a new pending link but does not process it.
 * ProcessDeepLink or ProcessPendingDeepLink then resolves the Uri to a message, publishes it on
 * the UI thread through the event aggregator and sends an analytics event. It also clears the
 * pending slot when the processed Uri equals it.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.Http.DeepLink.Receiver;
using Sydenor.Backend.Http.DeepLink.Resolver;
using AiUnity.NLog.Core;
using PeldaRia.Logging;

namespace Sydenor.Backend.Http.DeepLink
{
    /// <summary>
    /// Gets messages from IDeepLinkReceiver, resolve them to message form IDeepLinkMessage and publish message
    /// via IEventAggregator. A processed deep link that was pending is removed from pending deep links.
    /// </summary>
    public class DeepLinkProcessor : IDeepLinkProcessor
    {
        private const string EventName = "deeplink_open_event";
        private const string GaUuId = "uuid";
        private const string GaUrl = "url";
        
        private static readonly NLogger Log = SydenorLogger.GetLogger();

        private readonly IAnalyticEventDataCollector eventDataCollector;
        private readonly IEventAggregator messenger;

        private readonly IDeepLinkReceiver receiver;
        private readonly IDeepLinkResolver resolver;

        public DeepLinkProcessor(
            IDeepLinkReceiver receiver,
            IDeepLinkResolver resolver,
            IEventAggregator messenger,
            IAnalyticEventManager analyticEventManager)
        {
            this.messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            this.receiver = receiver ?? throw new ArgumentNullException(nameof(receiver));
            this.resolver = resolver ?? throw new ArgumentException("resolver");

            this.receiver.DeepLinkReceived += DeepLinkReceived;

            //one deep link can fire on first start of application. 
            Uri uri;
            // The receiver may have captured a link before this subscription existed, since
            // BasicDeepLinkReceiver reads Application.absoluteURL in its own constructor, so that
            // link is taken from LastReceivedDeepLink. It becomes pending without raising
            // ExternalDeepLinkReceived.
            if (Uri.TryCreate(this.receiver.LastReceivedDeepLink, UriKind.Absolute, out uri) &&
                resolver.IsSupportedDeepLink(uri))
            {
                PendingDeepLink = uri;
            }
            
            eventDataCollector = analyticEventManager?.CreateEventDataCollector(EventName) ?? throw new ArgumentNullException(nameof(analyticEventManager));
        }

        public bool HasPendingDeepLink => PendingDeepLink != null;

        public event Action<Uri> ExternalDeepLinkReceived;

        public Uri PendingDeepLink { get; private set; }

        public void DiscardPendingDeepLink()
        {
            PendingDeepLink = null;
        }

        /// <summary>
        /// Returns true only when resolving and publishing succeed; every exception is caught and
        /// turned into false, so callers never see a throw.
        /// </summary>
        public bool ProcessDeepLink(Uri uri)
        {
            try
            {
                //resolve method throws an error if deep link id not correct or not supports
                IDeepLinkMessage deepLinkMessage = resolver.ResolveDeepLink(uri);
                messenger.PublishOnUIThread(deepLinkMessage);
                
                SendOpenDeepLinkAnalytics(deepLinkMessage);
                
                return true;
            }
            catch (ArgumentNullException exc)
            {
                Log.Error(exc, exc.Message);
                return false;
            }
            catch (Exception exc)
            {
                // The resolver marks its unsupported-scheme and unknown-host errors with Source
                // "IDeepLinkResolver", and only those, for a Uri whose Host equals "FB", go
                // unlogged. The ArgumentExceptions thrown by BaseSydenorDeepLinkMessage do not set
                // Source and are always logged.
                if (exc is ArgumentException aExc 
                    && aExc.Source == nameof(IDeepLinkResolver) 
                    && uri.Host == "FB")
                {
                    //silence FB uplink path error
                }
                else
                {
                    Log.Error(exc, exc.Message);  
                }
                return false;
            }
            finally
            {
                // Runs on success and failure alike, so a pending link that fails to resolve is
                // dropped rather than kept for another try. Uri's == compares by value, so an
                // equal Uri built separately also clears it.
                if (uri == PendingDeepLink)
                {
                    DiscardPendingDeepLink();
                }
            }
            
        }

        public void Dispose()
        {
            receiver.DeepLinkReceived -= DeepLinkReceived;
        }

        public bool IsSupportedDeepLink(Uri uri)
        {
            return resolver.IsSupportedDeepLink(uri);
        }

        /// <summary>
        /// Send pending deeplink as message.
        /// </summary>
        /// <returns></returns>
        public bool ProcessPendingDeepLink()
        {
            return HasPendingDeepLink && ProcessDeepLink(PendingDeepLink);
        }

        private void SendOpenDeepLinkAnalytics(IDeepLinkMessage deepLinkMessage)
        {
            // Links without a uuid send no analytics event; for BaseSydenorDeepLinkMessage the
            // uuid is set only once its query string has been parsed.
            if (string.IsNullOrEmpty(deepLinkMessage.UuId))
            {
                return;
            }

            eventDataCollector.WithParameterValue(GaUuId, deepLinkMessage.UuId);
            eventDataCollector.WithParameterValue(GaUrl, deepLinkMessage.OriginalUri.ToString());
            eventDataCollector.SendAsync();
        }

        private void DeepLinkReceived(string uriString)
        {
            Uri uri;
            // A new supported link replaces any earlier pending one; strings that are not absolute
            // URIs or that use another scheme are ignored without notice.
            if (!Uri.TryCreate(uriString, UriKind.Absolute, out uri) || !resolver.IsSupportedDeepLink(uri))
            {
                return;
            }
            PendingDeepLink = uri;
            var handler = ExternalDeepLinkReceived;
            if (handler != null)
            {
                handler(PendingDeepLink);
            }
        }
    }
}
