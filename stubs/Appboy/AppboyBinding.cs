// Stand-in for the Braze (Appboy) SDK's AppboyBinding: an outside marketing service. The backend
// only imports the namespace; the members the UI calls come with the UI.
namespace Appboy
{
    public static class AppboyBinding
    {
    }
}
