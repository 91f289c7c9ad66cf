/*
 * Shows an embedded browser inside a UIRawImage. On Initialize, WebView<BrowserType> adds the
 * browser, pointer handling and cursor rendering, and it copies each updated browser texture into
 * the image. WebView adds setup on top: Init stores a start URL, an optional script and a cookie
 * flag. The browser-ready callback then loads that URL, after deleting the host's cookies if
 * asked, and the script runs on navigation state changes. Loaded pages are passed to subclasses
 * through OnUrlLoaded.
 */
using System;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using PeldaRia.UI;
using ZenFulcrum.EmbeddedBrowser;
using Promise = ZenFulcrum.EmbeddedBrowser.Promise;

namespace Sydenor.UI.WebBrowser
{
    public class LoadedUrlEventArgs : EventArgs
    {
        public Uri Url { get; set; }
    }

    public class WebView : WebView<Browser>
    {
        private static readonly NLogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Read only when OnBrowserReady and ExecuteInitScript run, so values given to Init take
        /// effect at those callbacks, not at the Init call.
        /// </summary>
        private string initUrl, initScript;
        private bool clearCookies;
        
        protected override void Initialize()
        {
            base.Initialize();
            
            InitBrowserListeners();
        }

        public void ShowDebugConsole()
        {
            Browser.ShowDevTools(true);
        }
        
        public void Init(string url, string initJScript = null, bool clearHostCookies = false)
        {
            initUrl = url;
            initScript = initJScript;
            clearCookies = clearHostCookies;
            
            if (!string.IsNullOrEmpty(initJScript))
            {
                // Once subscribed, the script is evaluated again on every navigation state change,
                // not just once.
                Browser.onNavStateChange += ExecuteInitScript;
            }
        }
        
        protected override void OnDestroy()
        {
            Browser.onLoad -= OnBrowserLoaded;
            // Removing a handler that was never added does nothing for C# events, so this also
            // holds when Init had no script.
            Browser.onNavStateChange -= ExecuteInitScript;
            base.OnDestroy();
        }

        /// <summary>
        /// Hook for subclasses, called with each loaded URL that parses; the base does nothing.
        /// </summary>
        protected virtual void OnUrlLoaded(Uri loadedUrl)
        {
            
        }

        protected virtual void OnBrowserReady()
        {
            // Without a stored URL nothing is loaded here.
            if (string.IsNullOrEmpty(initUrl))
                return;

            if (clearCookies)
            {
                // The URL is loaded in the callback, after cookie deletion has finished or failed.
                ClearHostCookies(initUrl, urlToLoad =>
                {
                    Url = urlToLoad;
                });
            }
            else
            {
                Url = initUrl;
            }
        }

        private void InitBrowserListeners()
        {
            Browser.onLoad += OnBrowserLoaded;
            Browser.WhenReady(OnBrowserReady);
        }

        private void OnBrowserLoaded(JSONNode node)
        {
            // Relative URLs are accepted as well; a url value that does not parse is ignored.
            if (Uri.TryCreate(node["url"], UriKind.RelativeOrAbsolute, out Uri loadedUrl))
            {
                OnUrlLoaded(loadedUrl);
            }
        }
        
        private void ClearAllCookies()
        {
            Browser.CookieManager.ClearAll();
        }
        
        private void ClearHostCookies(string url, Action<string> afterDoneAction)
        {
            // Throws UriFormatException before any cookie is touched when the URL is not absolute,
            // so an Init that clears cookies needs an absolute URL.
            Uri uri = new Uri(url);
            Browser.CookieManager.GetCookies().Then(list =>
            {
                // delete all cookies for domain containing the host
                list.ForEach(c =>
                {
                    // Substring match: for host b.c, cookies with domain .b.c or a.b.c are
                    // deleted, but for host a.b.c a cookie set on .b.c is kept.
                    if (c.domain.Contains(uri.Host))
                    {
                        c.Delete();
                    }
                });
                if (Log.IsDebugEnabled) Log.Debug($"Cookies for host: {uri.Host} was deleted.");
            }).Catch(exception =>
            {
                Log.Warn(exception, $"Cookies for host: {uri.Host} was not delete, cause: {exception?.Message}");
            }).Done(list =>
            {
                // Both Done callbacks run the continuation, so the page still loads when listing
                // the cookies failed.
                afterDoneAction?.Invoke(url);
            }, exception =>
            {
                afterDoneAction?.Invoke(url);
            });
        }

        private void ExecuteInitScript()
        {
            if (!string.IsNullOrEmpty(initScript))
            {
                // Script errors are only logged; the caller is not told.
                Browser.EvalJS(initScript, "scripted command").Catch(exception =>
                {
                    Log.Error(exception, "Challenge web detail was not modified");
                }).Then(ret =>
                {
                    Log.Debug($"Challenge web detail was modified");
                }).ToWaitFor(false);
            }
        }
    }
    
    public abstract class WebView<BrowserType> : UIRawImage where BrowserType : Browser
    {
        protected BrowserType Browser { get; private set; }
        
        protected override void Initialize()
        {
            base.Initialize();
            
            Browser = AddComponent<BrowserType>();
            Browser.EnableInput = true;
            Browser.onTextureUpdated += OnTextureUpdated;
            Browser.UIHandler = AddComponent<PointerUIGUI>();
            AddComponent<CursorRendererOS>();
        }
        
        public string Url {
            get => Browser.Url;
            set => Browser.Url = value;
        }

        private void OnTextureUpdated()
        {
            Texture = Browser.Texture;
        }
    }
}
