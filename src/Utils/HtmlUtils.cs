using System.Net;
using System.Text.RegularExpressions;

namespace Sydenor.Utils
{
    public static class HtmlUtils
    {
        private static readonly Regex LineBreakTags = new Regex(@"<\s*(br|/p|/div|/li)\s*/?\s*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static readonly Regex Tags = new Regex(@"<[^>]*>", RegexOptions.Compiled);

        /// <summary>
        /// Plain text of an HTML fragment: tags removed (line breaks and block ends become new
        /// lines), entities decoded, outer white space trimmed. Null stays null.
        /// </summary>
        public static string StripHtml(string html)
        {
            if (html == null)
            {
                return null;
            }

            string text = LineBreakTags.Replace(html, "\n");
            text = Tags.Replace(text, string.Empty);
            return WebUtility.HtmlDecode(text).Trim();
        }
    }
}
