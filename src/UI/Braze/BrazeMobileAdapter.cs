/*
 * Talks to Braze through the native Appboy Unity binding. InitializeSdk finds a
 * BrazeMobileCallback component on a named scene object, subscribes to its in-app messages, marks
 * the adapter Ready and then replays any messages the callback queued earlier. Each incoming
 * message is converted to InAppMessageData under a freshly generated TriggerId, and its raw JSON
 * is kept under that id. This lets impression and button-click logging hand the original JSON back
 * to the binding. CleanInAppMessage drops that entry when the message is no longer needed.
 */
using System.Collections.Generic;
using AiUnity.NLog.Core;
using Appboy;
using Appboy.Models.InAppMessage;
using Sydenor.UI.Braze.Data;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.UI.Braze {
    public class BrazeMobileAdapter : IBrazeAdapter {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        private const string BrazeGameObjectName = "BrazeMobileCallback";

        private BrazeAdapterState state;
        /// <summary>
        /// Maps generated TriggerId to the raw Braze JSON; the entry lives until CleanInAppMessage
        /// removes it.
        /// </summary>
        private readonly Dictionary<string, string> originalJson = new Dictionary<string, string>();
        private BrazeMobileCallback brazeCallback;

        public event System.EventHandler<InAppMessageEventArgs> InAppMessageReceived;
        public event System.EventHandler<BrazeAdapterStateEventArgs> StateChanged;

        public BrazeAdapterState State {
            get => state;
            // Mirrors the new state onto the callback component, when one was found, before
            // notifying listeners.
            private set {
                if (state != value) {
                    state = value;
                    if (null != brazeCallback) {
                        brazeCallback.State = value;
                    }
                    StateChanged?.Invoke(this, new BrazeAdapterStateEventArgs(value));
                }
            }
        }

        public void InitializeSdk(BrazeSdkSettingsData settings) {
            State = BrazeAdapterState.Initializing;

            GameObject callbackObject = GameObject.Find(BrazeGameObjectName);
            if (null != callbackObject) {
                brazeCallback = callbackObject.GetComponent<BrazeMobileCallback>();
            }

            // Without the component there is no message source, so the adapter stops at
            // InitializationFailed with no subscription.
            if (null == brazeCallback) {
                log.Warn($"Component BrazeMobileCallback has not been found in GameObject BrazeMobileCallback in MainScene.");
                
                State = BrazeAdapterState.InitializationFailed;
                return;
            }

            brazeCallback.InAppMessageReceived += BrazeCallbackInAppMessageReceivedCallback;

            // Ready is set before the queued messages are replayed, so handlers that log
            // impressions from InAppMessageReceived pass their Ready checks.
            State = BrazeAdapterState.Ready;

            TakePreLoadMessages();
        }

        public bool StartUserSession(string brazeUserId) {
            if (State != BrazeAdapterState.Ready) {
                return false;
            }

            AppboyBinding.ChangeUser(brazeUserId, null);
            return true;
        }

        /// <summary>
        /// Runs regardless of State, unlike the other binding calls here.
        /// </summary>
        public void WipeData() {
            AppboyBinding.WipeData();
        }

        public void LogCustomEvent(string eventName, Dictionary<string, object> properties) {
            if (State != BrazeAdapterState.Ready) {
                return;
            }

            // Null or empty properties use the overload without properties.
            if (null == properties || properties.Count == 0) {
                AppboyBinding.LogCustomEvent(eventName);
            } else {
                AppboyBinding.LogCustomEvent(eventName, properties);
            }
        }

        public void LogMessageImpression(InAppMessageData message) {
            if (State != BrazeAdapterState.Ready) {
                return;
            }

            // An unknown TriggerId sends "{}" instead of the original JSON.
            AppboyBinding.LogInAppMessageImpression(OriginalJson(message));
        }

        public void LogInAppMessageButtonClick(InAppMessageData message, InAppMessageButtonData button) {
            if (State != BrazeAdapterState.Ready) {
                return;
            }

            // Rebuilds the message from its stored JSON because only immersive messages expose
            // buttons; any other message type logs nothing.
            IInAppMessage inApp = InAppMessageFactory.BuildInAppMessage(OriginalJson(message));
            IInAppMessageImmersive imm = inApp as IInAppMessageImmersive;
            if (null == imm) {
                return;
            }

            if (null != imm.Buttons && imm.Buttons.Count > 0) {
                imm.LogButtonClicked(button.Id);
            }
        }

        public void CleanInAppMessage(InAppMessageData message) {
            originalJson.Remove(message.TriggerId);
        }

        private void BrazeCallbackInAppMessageReceivedCallback(object sender, string message) {
            OnBrazeMobileSdkMessageReceived(message);
        }

        private void TakePreLoadMessages() {
            if (null == brazeCallback.MessageQueue || brazeCallback.MessageQueue.Count == 0) {
                return;
            }

            // Removal happens after the loop so the queue is not changed while it is being
            // enumerated.
            List<string> remove = new List<string>();
            foreach (var message in brazeCallback.MessageQueue) {
                OnBrazeMobileSdkMessageReceived(message);
                remove.Add(message);
            }

            remove.ForEach(message => { brazeCallback.MessageQueue.Remove(message); });
        }

        private void OnBrazeMobileSdkMessageReceived(string message) {
            InAppMessageData inAppMessageData = InAppMessageDataExtension.CreateFromMobileJson(message);

            // CreateFromMobileJson assigns a new GUID each time, so each received message normally
            // gets its own entry.
            if (!originalJson.ContainsKey(inAppMessageData.TriggerId)) {
                originalJson.Add(inAppMessageData.TriggerId, message);
            } else {
                log.Warn($"The same inApp message with TriggerId:{inAppMessageData.TriggerId} has been already received.");
            }

            InAppMessageReceived?.Invoke(this, new InAppMessageEventArgs(inAppMessageData));
        }

        /// <summary>
        /// Falls back to the empty JSON object "{}" when no entry exists for the TriggerId.
        /// </summary>
        private string OriginalJson(InAppMessageData message) {
            return !originalJson.TryGetValue(message.TriggerId, out var json)
                ? "{}"
                : json;
        }
    }
}
