/*
 * Adds an embedded browser component to its GameObject with rendering and input switched off, so
 * pages load with nothing shown, and exposes its URL. The generic base lets a subclass pick the
 * browser type, and the empty HeadlessBrowser class fixes it to Browser so that it can be added as
 * a component.
 */
using AiUnity.NLog.Core;
using PeldaRia.UI.Controller;
using ZenFulcrum.EmbeddedBrowser;

namespace Sydenor.UI.WebBrowser
{
    public class HeadlessBrowser : HeadlessBrowser<Browser>
    {
    }
    
    public abstract class HeadlessBrowser<BrowserType> : MonoBehaviourWithLog where BrowserType : Browser
    {
        protected BrowserType browser;
        
        protected virtual void Awake()
        {
            browser = gameObject.AddComponent<BrowserType>();
            browser.EnableRendering = false;
            browser.EnableInput = false;
        }

        public string Url {
            // Usable only after Awake; before that browser is null.
            get => browser.Url;
            set => browser.Url = value;
        }
    }
}
