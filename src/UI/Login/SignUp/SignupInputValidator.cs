using System;
using System.Collections.Generic;

namespace Sydenor.UI.Login.SignUp
{
    /// <summary>
    /// Rules of the sign-up form: an e-mail, a password of at least 6 characters and its
    /// confirmation, which must equal the password the screen holds at check time.
    /// </summary>
    public class SignupInputValidator : InputValidator
    {
        public const string EmailPattern = "^[^@\\s]+@[^@\\s]+\\.[^@\\s]+$";

        public const string InputEmail = "email";
        public const string InputPassword = "password";
        public const string InputConfirmPassword = "confirmPassword";

        public SignupInputValidator(Func<string> getPassword)
        {
            AddValidation(InputEmail, new List<Condition>
            {
                new ConditionPattern("\\S", I18n.Other.Get("EmailMustNotBeEmpty")),
                new ConditionPattern(EmailPattern, I18n.Other.Get("signupEmailOnlyFieldError"))
            });
            AddValidation(InputPassword, new List<Condition>
            {
                new ConditionPattern("^.{6,}$", I18n.Other.Get("shortPasswordErrorMessage"))
            });
            AddValidation(InputConfirmPassword, new List<Condition>
            {
                new ConditionPredicate(value => value == getPassword(), I18n.Other.Get("PasswordsDoNotMatch"))
            });
        }
    }
}
