/*
 * Sets the embedded browser library's user agent to the fixed string held in IEUserAgent,
 * replacing the one it would send otherwise.
 */
using ZenFulcrum.EmbeddedBrowser;

namespace Sydenor.UI.WebBrowser
{
    public static class WebViewHelper {
        const string IEUserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64; Trident/7.0; .NET4.0C; .NET4.0E; .NET CLR 2.0.50727; .NET CLR 3.0.30729; .NET CLR 3.5.30729; Zoom 3.6.0; rv:11.0) like Gecko";

        public static void SetUserAgent() {
            UserAgent.SetUserAgent(IEUserAgent);
        }
    }
}
