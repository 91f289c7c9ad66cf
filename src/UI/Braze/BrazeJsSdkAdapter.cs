/*
 * Drives the Braze JavaScript SDK inside an embedded browser page and relays its results to C#.
 * Start marks the adapter Initializing and, once the browser is ready, loads the init page and
 * registers the JS-to-C# callback. It then initializes the SDK if settings already exist.
 * Otherwise InitializeSdk does so when it is called. The JS side answers through that callback:
 * "js-sdk-initialized" moves State to Ready or InitializationFailed, and "in-app-message" raises
 * InAppMessageReceived. Calls into JS are fire-and-forget promises, so a true return or a silent
 * return says nothing about what the JS function did.
 */
using AiUnity.NLog.Core;
using fastJSON;
using Sydenor.UI.Braze.Data;
using PeldaRia.Logging;
using ZenFulcrum.EmbeddedBrowser;

namespace Sydenor.UI.Braze {
    public class BrazeJsSdkAdapter : Browser, IBrazeAdapter {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// Used to attach result-logging callbacks only when debug output would actually be
        /// written.
        /// </summary>
        private bool Debug => log.IsDebugEnabled;

        private const string BrazeInitURL = "localGame://BrazeInit.html";

        private const string SendMessageToUnityJsCallback = "SendMessageToUnityNative";

        private const string BrazeJsStartUserSessionJsFuncCall = "BrazeJsStartUserSessionCall";
        private const string BrazeJsLogInAppMessageImpressionFuncCall = "BrazeJsLogInAppMessageImpressionCall";
        private const string BrazeJsLogInAppMessageButtonClickFuncCall = "BrazeJsLogInAppMessageButtonClickCall";
        private const string BrazeJsCleanInAppMessageFuncCall = "BrazeJsCleanInAppMessageCall";
        private const string BrazeJsDestroyFuncCall = "BrazeJsDestroyCall";
        private const string BrazeJsInitializeSdkFuncCall = "BrazeJsInitializeSdkCall";
        private const string BrazeLogCustomEventCall = "BrazeJsLogCustomEventCall";
        private const string BrazeJsWipeDataCall = "BrazeJsWipeDataCall";

        private BrazeSdkSettingsData sdkSettings;
        private BrazeJsSdkInfoData sdkInfo;
        private BrazeAdapterState state;

        /// <summary>
        /// Raises StateChanged only on a real change, so assigning the current value again is
        /// silent.
        /// </summary>
        public BrazeAdapterState State {
            get => state;
            private set {
                if (state != value) {
                    state = value;
                    StateChanged?.Invoke(this, new BrazeAdapterStateEventArgs(value));
                }
            }
        }

        public event System.EventHandler<InAppMessageEventArgs> InAppMessageReceived;
        public event System.EventHandler<BrazeAdapterStateEventArgs> StateChanged;

        private void Start() {
            State = BrazeAdapterState.Initializing;
            WhenReady(() => {
                // Loads the page that hosts the JS SDK functions called below.
                Url = BrazeInitURL;

                // Registered before initialization starts, so the "js-sdk-initialized" reply can
                // reach OnBrazeJsSdkMessageReceived.
                RegisterFunction(SendMessageToUnityJsCallback, OnBrazeJsSdkMessageReceived);

                // Covers InitializeSdk having been called before the browser became ready.
                if (null != sdkSettings) {
                    InitAppBoySdk(sdkSettings);
                }
            });

            // Fires for any browser being destroyed, so it reacts only to this one, and only tears
            // down the JS SDK while Ready.
            onAnyBrowserDestroyed += (browser) => {
                if (browser == this && State == BrazeAdapterState.Ready) {
                    FreeBrazeJsSdk();
                }
            };
        }

        /// <summary>
        /// A second call throws, even with identical settings. If the browser is not ready yet, the
        /// stored settings are picked up by the WhenReady callback in Start.
        /// </summary>
        public void InitializeSdk(BrazeSdkSettingsData settings) {
            if (null != sdkSettings) {
                throw new System.InvalidOperationException(
                    "InitializeSdk method can be called just once during adapter set up!");
            }

            sdkSettings = settings;
            if (IsReady) {
                InitAppBoySdk(sdkSettings);
            }
        }

        /// <summary>
        /// Returns false without calling JS unless Ready. True only means the call was issued, not
        /// that the JS side succeeded.
        /// </summary>
        public bool StartUserSession(string brazeUserId) {
            if (State != BrazeAdapterState.Ready) {
                return false;
            }

            CallFunction(BrazeJsStartUserSessionJsFuncCall, brazeUserId)
                .Done();
            return true;
        }

        /// <summary>
        /// Ignored silently unless Ready.
        /// </summary>
        public void WipeData() {
            if (State != BrazeAdapterState.Ready) {
                return;
            }

            CallFunction(BrazeJsWipeDataCall)
                .Done();
        }

        /// <summary>
        /// Null properties are sent as the empty JSON object "{}". The JS return value is cast to
        /// bool and logged at Info level.
        /// </summary>
        public void LogCustomEvent(string eventName, System.Collections.Generic.Dictionary<string, object> properties) {
            string jsonProperties = "{}";
            if (null != properties) {
                jsonProperties = JSON.ToJSON(properties);
            }

            var promise = CallFunction(BrazeLogCustomEventCall, eventName, jsonProperties);
            promise.Then((jsReturn) => {
                bool value = (bool)jsReturn;
                log.Info($"{BrazeLogCustomEventCall} js function returned value - [value={value}]");
            });
            promise.Done();
        }

        /// <summary>
        /// The JS result is only inspected when debug logging is enabled; otherwise the promise is
        /// just finished.
        /// </summary>
        public void LogMessageImpression(InAppMessageData message) {
            var promise = CallFunction(BrazeJsLogInAppMessageImpressionFuncCall, message.TriggerId);

            if (Debug) {
                promise.Then((jsReturn) => {
                    bool value = (bool)jsReturn;
                    log.Debug($"{BrazeJsLogInAppMessageImpressionFuncCall} js function returned value - [value={value}]");
                });
            }

            promise.Done();
        }

        public void LogInAppMessageButtonClick(InAppMessageData message, InAppMessageButtonData button) {
            var promise = CallFunction(BrazeJsLogInAppMessageButtonClickFuncCall, message.TriggerId, button.Id);
            if (Debug) {
                promise.Then((jsReturn) => {
                    bool value = (bool)jsReturn;
                    log.Debug(
                        $"{BrazeJsLogInAppMessageButtonClickFuncCall} js function returned value - [value={value}]");
                });
            }

            promise.Done();
        }

        public void CleanInAppMessage(InAppMessageData message) {
            CallFunction(BrazeJsCleanInAppMessageFuncCall, message.TriggerId)
                .Done();
        }

        /// <summary>
        /// Invoked from the destroy handler in Start. The repeated Ready check keeps the destroy
        /// call from reaching an SDK that never finished initializing.
        /// </summary>
        private void FreeBrazeJsSdk() {
            if (State != BrazeAdapterState.Ready) {
                return;
            }

            CallFunction(BrazeJsDestroyFuncCall)
                .Done();
        }

        /// <summary>
        /// The API key and endpoint go as separate arguments, and the whole settings object is also
        /// serialized as the third argument.
        /// </summary>
        private void InitAppBoySdk(BrazeSdkSettingsData settings) {
            CallFunction(BrazeJsInitializeSdkFuncCall, settings.ApiKey, settings.SdkEndpoint, JSON.ToJSON(settings))
                .Done();
        }

        /// <summary>
        /// Expects at least two parameters: a message type string and a JSON string payload.
        /// Shorter calls and unknown types are ignored.
        /// </summary>
        private void OnBrazeJsSdkMessageReceived(JSONNode jsParams) {
            if (jsParams.Count < 2) {
                return;
            }

            string type = (string)jsParams[0];

            switch (type) {
                case "js-sdk-initialized":
                    // The SdkReady flag in the payload decides between Ready and
                    // InitializationFailed.
                    sdkInfo = JSON.ToObject<BrazeJsSdkInfoData>((string)jsParams[1]);
                    if (sdkInfo.SdkReady) {
                        State = BrazeAdapterState.Ready;
                    } else {
                        State = BrazeAdapterState.InitializationFailed;
                    }

                    break;
                case "in-app-message":
                    InAppMessageData inAppMessageData = JSON.ToObject<InAppMessageData>((string)jsParams[1]);

                    InAppMessageReceived?.Invoke(this,
                        new InAppMessageEventArgs(inAppMessageData));
                    break;
            }
        }
    }
}
