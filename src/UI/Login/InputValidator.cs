using System.Collections.Generic;

namespace Sydenor.UI.Login
{
    /// <summary>
    /// Validates a form's inputs by key. Each key has a list of conditions; the first one a value
    /// fails gives that key's error message until the next ValidateAll.
    /// </summary>
    public class InputValidator
    {
        private readonly Dictionary<string, List<Condition>> validations = new Dictionary<string, List<Condition>>();
        private readonly Dictionary<string, string> errorMessages = new Dictionary<string, string>();

        protected void AddValidation(string key, List<Condition> conditions)
        {
            validations[key] = conditions;
        }

        /// <summary>
        /// Checks every registered key against its value in the inputs (a missing value counts as
        /// null) and returns true only when all of them pass.
        /// </summary>
        public bool ValidateAll(Dictionary<string, string> inputs)
        {
            errorMessages.Clear();
            var valid = true;
            foreach (var validation in validations)
            {
                string value;
                inputs.TryGetValue(validation.Key, out value);
                foreach (var condition in validation.Value)
                {
                    if (!condition.IsValid(value))
                    {
                        errorMessages[validation.Key] = condition.ErrorMessage;
                        valid = false;
                        break;
                    }
                }
            }

            return valid;
        }

        /// <summary>
        /// The message of the key's failed condition, or null when the key passed.
        /// </summary>
        public string GetErrorMessage(string key)
        {
            string message;
            return errorMessages.TryGetValue(key, out message) ? message : null;
        }
    }
}
