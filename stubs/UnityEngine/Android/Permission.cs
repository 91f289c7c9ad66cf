// Stand-in for the Unity engine's Android permissions: this player is no Android device, so nothing is granted or asked.
namespace UnityEngine.Android
{
    public struct Permission
    {
        public const string FineLocation = "android.permission.ACCESS_FINE_LOCATION";

        public static bool HasUserAuthorizedPermission(string permission)
        {
            return false;
        }

        public static void RequestUserPermissions(string[] permissions)
        {
        }
    }
}
