using System.Text.RegularExpressions;

namespace Sydenor.UI.Login
{
    /// <summary>
    /// Met when the whole value matches the regular expression; a null value never matches.
    /// </summary>
    public class ConditionPattern : Condition
    {
        private readonly Regex regex;
        private readonly string errorMessage;

        public ConditionPattern(string pattern, string errorMessage)
        {
            regex = new Regex(pattern);
            this.errorMessage = errorMessage;
        }

        public override string ErrorMessage => errorMessage;

        public override bool IsValid(string value)
        {
            return value != null && regex.IsMatch(value);
        }
    }
}
