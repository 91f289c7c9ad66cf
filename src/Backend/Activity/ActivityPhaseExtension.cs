/*
 * Converts ActivityPhase values to the names warmUp, activity and coolDown, and those names back
 * to phases.
 */
namespace Sydenor.Backend.Activity
{
    public static class ActivityPhaseExtension
    {
        public static string ConvertToString(this ActivityPhase thiz)
        {
            switch (thiz)
            {
                case ActivityPhase.Warmup: return "warmUp";
                case ActivityPhase.Normal: return "activity";
                case ActivityPhase.Cooldown: return "coolDown";
                // Any other phase value becomes the text unknown.
                default: return "unknown";
            }
        }

        public static ActivityPhase ToActivityPhase(this string name)
        {
            switch (name)
            {
                case "warmUp": return ActivityPhase.Warmup;
                case "activity": return ActivityPhase.Normal;
                case "coolDown": return ActivityPhase.Cooldown;
            }

            // Unlisted names, including unknown and null, map to Normal, so an unlisted phase does
            // not survive a round trip.
            return ActivityPhase.Normal;
        }
    }
}
