// Stand-in for the Zorro library's Zorro.Data namespace: the program imports it but calls nothing in it, so it holds only this marker.
namespace Zorro.Data
{
    internal static class NamespaceMarker
    {
    }
}
