// Stand-in for the Braze (Appboy) SDK's Appboy.Events namespace: the program imports it but calls nothing in it, so it holds only this marker.
namespace Appboy.Events
{
    internal static class NamespaceMarker
    {
    }
}
