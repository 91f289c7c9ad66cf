using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Core
{
    /// <summary>
    /// Names of a rider from the real name, for rides that show real names: short "J. Smith",
    /// long "John Smith". A missing part is left out; with no real name at all the username is
    /// used.
    /// </summary>
    public static class RiderNameFormatter
    {
        public static string FormatName(RiderDisplayStyle style, string username, string firstname, string lastname)
        {
            var first = firstname?.Trim();
            var last = lastname?.Trim();

            if (string.IsNullOrEmpty(first) && string.IsNullOrEmpty(last))
            {
                return username;
            }

            if (string.IsNullOrEmpty(first))
            {
                return last;
            }

            if (string.IsNullOrEmpty(last))
            {
                return first;
            }

            return style == RiderDisplayStyle.NameShort
                ? $"{first.Substring(0, 1)}. {last}"
                : $"{first} {last}";
        }
    }
}
