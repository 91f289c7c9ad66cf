// Stand-in for the ZenFulcrum embedded browser's JSFunction: a program function that the page's JavaScript may call.
namespace ZenFulcrum.EmbeddedBrowser
{
    public delegate void JSFunction(JSONNode args);
}
