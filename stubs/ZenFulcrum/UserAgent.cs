// Stand-in for the ZenFulcrum embedded browser's UserAgent: the user agent string the browser sends, set for the whole process.
namespace ZenFulcrum.EmbeddedBrowser
{
    public static class UserAgent
    {
        private static string userAgent = "Mozilla/5.0 (Windows NT 10.0; Win64; x64) ZFBrowser";

        public static void SetUserAgent(string agent)
        {
            userAgent = agent;
        }
    }
}
