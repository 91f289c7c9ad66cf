/*
 * Replaces {name} placeholders in a template with dictionary values and expands backslash escapes,
 * both in a single regex pass.
 */
using PeldaRia.Utils;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Sydenor.Utils
{
    public static class StringTemplate
    {
        public static string Render(string template, IDictionary<string, object> variables)
        {
            // A null template returns null before variables is checked, so Render(null, null)
            // returns null rather than throwing.
            if (template == null)
            {
                return null;
            }
            else if (variables == null)
            {
                throw new ArgumentNullException("variables");
            }

            // Example: "Hi {user}\n" with user = "Ann" gives "Hi Ann" followed by a newline. A
            // missing variable such as "{x}", or an unmapped escape such as "\t", falls through
            // and is returned unchanged.
            return RenderExpr.Replace(template, match =>
            {
                switch (match.Value[0])
                {
                    case '\\':
                        {
                            string value;

                            if (EscapeChars.TryGetValue(match.Value[1], out value))
                            {
                                return value;
                            }

                            break;
                        }

                    case '{':
                        {
                            var name = match.Groups[1].Value;
                            object value;

                            if (variables.TryGetValue(name, out value))
                            {
                                return StringUtils.ToString(value);
                            }

                            break;
                        }

                }

                return match.Value;
            });
        }

        /// <summary>
        /// Because the regex matches the backslash first, "\{user}" renders as the literal "{user}"
        /// and is not substituted.
        /// </summary>
        private static readonly Dictionary<char, string> EscapeChars = new Dictionary<char, string>
        {
            { 'r', "\r" },
            { 'n', "\n" },
            { '\\', "\\" },
            { '{', "{" }
        };

        private static readonly Regex RenderExpr = new Regex(@"\\.|{([A-Za-z0-9_.\-]+)}", RegexOptions.Compiled);
    }
}
