// Stand-in for the Facebook SDK's settings asset: the app's Facebook app id, as a build's asset holds it (a stand-in id); the host may set another.
namespace Facebook.Unity.Settings
{
    public static class FacebookSettings
    {
        public static string AppId { get; set; } = "100000000000001";
    }
}
