// Stand-in for AiUnity's string extensions: the first regex match in a string.
using System.Text.RegularExpressions;

namespace AiUnity.Common.Extensions
{
    public static class StringExtensions
    {
        // The text of the first match, or null when there is none.
        public static string FirstMatch(this string input, string pattern)
        {
            if (input == null)
            {
                return null;
            }

            var match = Regex.Match(input, pattern);
            return match.Success ? match.Value : null;
        }
    }
}
