// Stand-in for the ZenFulcrum embedded browser's IBrowserUI: what feeds a browser mouse and keyboard input.
namespace ZenFulcrum.EmbeddedBrowser
{
    public interface IBrowserUI
    {
    }
}
