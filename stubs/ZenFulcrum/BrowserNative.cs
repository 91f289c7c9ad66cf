// Stand-in for the ZenFulcrum embedded browser's native layer (a web renderer): it keeps the profile folder it is given and renders nothing.
namespace ZenFulcrum.EmbeddedBrowser
{
    public static class BrowserNative
    {
        public static string ProfilePath { get; set; }
    }
}
