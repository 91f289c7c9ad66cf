using System;
using System.Globalization;

namespace Sydenor.UI.Login
{
    /// <summary>
    /// Met when the value is a number (dot as decimal separator) within the bounds, both included.
    /// Bounds and message are read at each check, so they follow the current settings.
    /// </summary>
    public class ConditionRange : Condition
    {
        private readonly Func<double> getFrom;
        private readonly Func<double> getTo;
        private readonly Func<string> getErrorMessage;

        public ConditionRange(Func<double> getFrom, Func<double> getTo, Func<string> getErrorMessage)
        {
            this.getFrom = getFrom;
            this.getTo = getTo;
            this.getErrorMessage = getErrorMessage;
        }

        public override string ErrorMessage => getErrorMessage();

        public override bool IsValid(string value)
        {
            double number;
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return false;
            }

            return number >= getFrom() && number <= getTo();
        }
    }
}
