// Stand-in for the ZenFulcrum embedded browser's Cookie: one cookie of the browser profile.
namespace ZenFulcrum.EmbeddedBrowser
{
    public class Cookie
    {
        private readonly CookieManager manager;

        public string domain { get; set; }

        public void Delete()
        {
            manager.Remove(this);
        }
    }
}
