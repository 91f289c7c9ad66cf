// Stand-in for the ZenFulcrum embedded browser's CookieManager: the profile's cookies; no page runs, so none are set but by the program.
using System.Collections.Generic;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class CookieManager
    {
        private readonly List<Cookie> cookies = new List<Cookie>();

        public IPromise<List<Cookie>> GetCookies()
        {
            var promise = new Promise<List<Cookie>>();
            promise.Resolve(new List<Cookie>(cookies));
            return promise;
        }

        public void ClearAll()
        {
            cookies.Clear();
        }

        internal void Remove(Cookie cookie)
        {
            cookies.Remove(cookie);
        }
    }
}
