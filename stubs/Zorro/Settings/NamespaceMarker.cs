// Stand-in for the Zorro library's Zorro.Settings namespace: the program imports it but calls nothing in it, so it holds only this marker.
namespace Zorro.Settings
{
    internal static class NamespaceMarker
    {
    }
}
