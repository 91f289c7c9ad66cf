/*
 * Validation rules for the login form, keyed by the input names that callers use to look them up.
 */
using System.Collections.Generic;

namespace Sydenor.UI.Login
{
    /// <summary>
    /// Rules of the login form: an e-mail as user name and a non-empty password.
    /// </summary>
    public class LoginInputValidator : InputValidator
    {
        public const string InputUsername = "username";
        public const string InputPassword = "password";

        public LoginInputValidator()
        {
            // User name conditions run in order: first it needs at least one non-whitespace
            // character, then it must match the sign-up e-mail pattern.
            AddValidation(InputUsername, new List<Condition>
            {
                new ConditionPattern("\\S", I18n.Other.Get("loginEmptyUsernameFieldError")),
                new ConditionPattern(SignUp.SignupInputValidator.EmailPattern, I18n.Other.Get("loginEmailOnlyFieldError"))
            });
            AddValidation(InputPassword, new List<Condition>
            {
                new ConditionPattern("^.+$", I18n.Other.Get("loginEmptyPasswordFieldError"))
            });
        }
    }
}
