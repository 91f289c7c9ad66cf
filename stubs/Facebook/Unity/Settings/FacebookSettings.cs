// Stand-in for the Facebook SDK's settings asset: the app's Facebook app id, which the host sets; none by default.
namespace Facebook.Unity.Settings
{
    public static class FacebookSettings
    {
        public static string AppId { get; set; } = "";
    }
}
