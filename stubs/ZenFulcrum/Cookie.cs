// Stand-in for the ZenFulcrum embedded browser's Cookie: one cookie of the browser profile.
namespace ZenFulcrum.EmbeddedBrowser
{
    public class Cookie
    {
        private readonly CookieManager manager;

        public Cookie(CookieManager manager)
        {
            this.manager = manager;
        }

        public string name { get; set; }

        public string value { get; set; }

        public string domain { get; set; }

        public string path { get; set; } = "/";

        public void Delete()
        {
            manager.Remove(this);
        }
    }
}
