// Stands in for the Braze Web SDK as the program's page localGame://BrazeInit.html runs it in the embedded browser (stubs/ZenFulcrum), which runs no JavaScript:
// the page's functions that the program calls, and its answers through the function the program registers, SendMessageToUnityNative(type, json).
// Its Braze service is the servers' stand-in at ServiceUrl (stubs/Server/BrazeEndpoints.cs), over HTTP, JSON bodies:
//   POST {ServiceUrl}sessions {"apiKey", "userId"} answers the user's in-app messages, each handed on as ("in-app-message", message);
//   POST {ServiceUrl}events {"apiKey", "userId", "type": "impression"|"click"|"custom", "triggerId", "buttonId", "name", "properties"}.
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;

namespace Appboy
{
    /// <summary>
    /// BrazeJsInitializeSdkCall reports ("js-sdk-initialized", {"sdkReady"}), ready when ServiceUrl
    /// is set; BrazeJsStartUserSessionCall fetches the user's in-app messages and hands them on,
    /// on the main thread, while the browser lives; the Log calls send their events. Each call
    /// answers true.
    /// </summary>
    public class BrazeWebSdkPage
    {
        public const string Url = "localGame://BrazeInit.html";

        private const string Callback = "SendMessageToUnityNative";

        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        private readonly Browser browser;

        private string apiKey;

        private string userId;

        public BrazeWebSdkPage(Browser browser)
        {
            this.browser = browser;
        }

        /// <summary>
        /// The Braze service's address; the Player sets it. Null leaves the SDK not ready.
        /// </summary>
        public static string ServiceUrl { get; set; }

        public IPromise<JSONNode> Call(string name, JSONNode[] arguments)
        {
            switch (name)
            {
                case "BrazeJsInitializeSdkCall":
                    apiKey = arguments[0];
                    browser.CallRegisteredFunction(Callback, "js-sdk-initialized", "{\"sdkReady\":" + (ServiceUrl != null ? "true" : "false") + "}");
                    break;
                case "BrazeJsStartUserSessionCall":
                    userId = arguments[0];
                    _ = HandOnMessagesAsync(userId);
                    break;
                case "BrazeJsWipeDataCall":
                    userId = null;
                    break;
                case "BrazeJsLogInAppMessageImpressionCall":
                    _ = PostAsync("events", new JsonObject { ["type"] = "impression", ["triggerId"] = (string)arguments[0] });
                    break;
                case "BrazeJsLogInAppMessageButtonClickCall":
                    _ = PostAsync("events", new JsonObject { ["type"] = "click", ["triggerId"] = (string)arguments[0], ["buttonId"] = (double)arguments[1] });
                    break;
                case "BrazeJsLogCustomEventCall":
                    _ = PostAsync("events", new JsonObject { ["type"] = "custom", ["name"] = (string)arguments[0], ["properties"] = JsonNode.Parse((string)arguments[1]) });
                    break;
            }
            var answer = new Promise<JSONNode>();
            answer.Resolve(true);
            return answer;
        }

        private async Task HandOnMessagesAsync(string sessionUserId)
        {
            string answer = await PostAsync("sessions", new JsonObject());
            if (answer == null)
            {
                return;
            }
            FrameRunner.Context.Post(_ =>
            {
                if (browser != null && userId == sessionUserId)
                {
                    foreach (JsonNode message in JsonNode.Parse(answer).AsArray())
                    {
                        browser.CallRegisteredFunction(Callback, "in-app-message", message.ToJsonString());
                    }
                }
            }, null);
        }

        /// <summary>
        /// The answer's text; null when the service is not set, unreachable or refuses.
        /// </summary>
        private async Task<string> PostAsync(string path, JsonObject body)
        {
            if (ServiceUrl == null || userId == null)
            {
                return null;
            }
            body["apiKey"] = apiKey;
            body["userId"] = userId;
            try
            {
                using (var content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json"))
                using (HttpResponseMessage response = await Http.PostAsync(ServiceUrl.TrimEnd('/') + "/" + path, content).ConfigureAwait(false))
                {
                    return response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync().ConfigureAwait(false) : null;
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                Debug.LogWarning("Braze service: " + e.Message);
                return null;
            }
        }
    }
}
