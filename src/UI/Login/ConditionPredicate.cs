/*
 * Validation condition that passes each value to a caller-supplied predicate and reports a fixed
 * error message when it fails.
 */
using System;

namespace Sydenor.UI.Login
{
    /// <summary>
    /// Met when the predicate holds for the value.
    /// </summary>
    public class ConditionPredicate : Condition
    {
        private readonly Func<string, bool> predicate;
        private readonly string errorMessage;

        public ConditionPredicate(Func<string, bool> predicate, string errorMessage)
        {
            this.predicate = predicate;
            this.errorMessage = errorMessage;
        }

        public override string ErrorMessage => errorMessage;

        /// <summary>
        /// The predicate runs on every call; nothing is cached.
        /// </summary>
        public override bool IsValid(string value)
        {
            return predicate(value);
        }
    }
}
