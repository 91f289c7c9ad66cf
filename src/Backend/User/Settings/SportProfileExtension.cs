/*
 * Converts SportProfile to and from its lowercase storage name. The two directions are not
 * symmetric: unknown profiles become "default", while unknown or null names become Cycling, so
 * "default" reads back as Cycling.
 */
namespace Sydenor.Backend.User.Settings
{
    public static class SportProfileExtension
    {
        public static string ConvertToString(this SportProfile thiz)
        {
            switch (thiz)
            {
                case SportProfile.Cycling:
                    return "cycling";
                case SportProfile.Running:
                    return "running";
                default:
                    return "default";
            }
        }

        public static SportProfile ToSportProfile(this string name)
        {
            switch (name)
            {
                case "cycling":
                    return SportProfile.Cycling;
                case "running":
                    return SportProfile.Running;
                default:
                    return SportProfile.Cycling;
            }
        }
    }
}
