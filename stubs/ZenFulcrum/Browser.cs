// Stand-in for the ZenFulcrum embedded browser's Browser component (a web renderer): it keeps the URL and settings, becomes ready on its
// first frame, and reports each URL set as loaded on the next frame (onNavStateChange, then onLoad with {url, status: 200}).
// It fetches nothing and runs no JavaScript: calls into the page settle with an undefined value, except on the Braze SDK page (localGame://BrazeInit.html),
// whose functions the Braze Web SDK stand-in (stubs/Appboy/BrazeWebSdkPage) plays.
using System;
using System.Collections.Generic;
using Appboy;
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class Browser : MonoBehaviour
    {
        private readonly List<Action> whenReady = new List<Action>();

        private readonly Dictionary<string, JSFunction> registeredFunctions = new Dictionary<string, JSFunction>();

        private string url = "";

        private string pendingLoad;

        private BrazeWebSdkPage page;

        public static event Action<Browser> onAnyBrowserDestroyed;

        public event Action onNavStateChange;

        public event Action<JSONNode> onLoad;

        public event Action onTextureUpdated;

        public bool IsReady { get; private set; }

        public string Url
        {
            get => url;
            set
            {
                url = value ?? "";
                pendingLoad = url;
                page = url == BrazeWebSdkPage.Url ? new BrazeWebSdkPage(this) : null;
            }
        }

        public bool EnableInput { get; set; } = true;

        public bool EnableRendering { get; set; } = true;

        public IBrowserUI UIHandler { get; set; }

        public CookieManager CookieManager { get; } = new CookieManager();

        // The page's image: blank, as nothing is rendered.
        public Texture2D Texture { get; private set; }

        public void WhenReady(Action callback)
        {
            if (IsReady)
            {
                callback();
            }
            else
            {
                whenReady.Add(callback);
            }
        }

        public void RegisterFunction(string name, JSFunction callback)
        {
            registeredFunctions[name] = callback;
        }

        public IPromise<JSONNode> CallFunction(string name, params JSONNode[] arguments)
        {
            return page != null ? page.Call(name, arguments) : Unanswered();
        }

        // The page's side: calls the function the program registered under that name, if any.
        internal void CallRegisteredFunction(string name, params JSONNode[] arguments)
        {
            if (registeredFunctions.TryGetValue(name, out JSFunction function))
            {
                function(JSONNode.Array(arguments));
            }
        }

        public IPromise<JSONNode> EvalJS(string script, string scriptURL)
        {
            return Unanswered();
        }

        public void ShowDevTools(bool show)
        {
        }

        private void Update()
        {
            if (!IsReady)
            {
                IsReady = true;
                Texture = new Texture2D(1, 1);
                onTextureUpdated?.Invoke();
                foreach (Action callback in whenReady.ToArray())
                {
                    callback();
                }
                whenReady.Clear();
                return;
            }
            if (pendingLoad != null)
            {
                string loaded = pendingLoad;
                pendingLoad = null;
                onNavStateChange?.Invoke();
                onLoad?.Invoke(JSONNode.Object(new Dictionary<string, JSONNode> { { "url", loaded }, { "status", 200.0 } }));
            }
        }

        private void OnDestroy()
        {
            onAnyBrowserDestroyed?.Invoke(this);
        }

        private static IPromise<JSONNode> Unanswered()
        {
            var promise = new Promise<JSONNode>();
            promise.Resolve(JSONNode.Undefined);
            return promise;
        }
    }
}
