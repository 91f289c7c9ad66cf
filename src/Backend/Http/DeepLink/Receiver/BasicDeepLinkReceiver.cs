/*
 * Feeds Unity's deep link activations into the base receiver. At construction it replays
 * Application.absoluteURL when the app was launched through a link, which happens before any
 * DeepLinkReceived subscriber exists. Dispose removes the Unity subscription.
 */
using System;
using UnityEngine;

namespace Sydenor.Backend.Http.DeepLink.Receiver
{
    public class BasicDeepLinkReceiver : BaseDeepLinkReceiver, IDisposable
    {
        public BasicDeepLinkReceiver()
        {
            Application.deepLinkActivated += OnDeepLinkReceived;
            if (!String.IsNullOrEmpty(Application.absoluteURL))
            {
                // Cold start and Application.absoluteURL not null so process Deep Link.
                OnDeepLinkReceived(Application.absoluteURL);
            }
        }

        public void Dispose()
        {
            Application.deepLinkActivated -= OnDeepLinkReceived;
        }
    }
}
