/*
 * Registers the validation rules for the three profile fields under the key names the profile
 * screen later uses to fetch each field's error message.
 */
using System;
using System.Collections.Generic;
using Sydenor.Utils;

namespace Sydenor.UI.Login.SignUp 
{
    public class EditProfileInputValidator : InputValidator
    {

        public const string InputNickname = "nickname";
        public const string InputWeight = "weight";
        public const string InputCountry = "country";


        public EditProfileInputValidator(
            Func<double> getWeightFrom, 
            Func<double> getWeightTo, 
            Func<string> getErrorMessage)
        {
            var errorMessage = I18n.Other.Get("invalidNicknameErrorMessage");

            // A nickname must be 4 to 25 characters, each a letter, digit, dot, underscore or
            // hyphen.
            var nicknameConditions = new List<Condition>
            {
                new ConditionPattern("^[a-zA-Z0-9._-]{4,25}$", errorMessage)
            };
            
            // The range bounds and the message come from the caller's delegates, not from fixed
            // values.
            var weightConditions = new List<Condition>
            {
                new ConditionRange(getWeightFrom, getWeightTo, getErrorMessage),
            };

            // Any country text of at least one character passes.
            var countryConditions = new List<Condition>
            {
                new ConditionPattern("^.{1,}$", I18n.Other.Get("countryMustNotBeEmptyErrorMessage")),
            };
            
            AddValidation(InputNickname, nicknameConditions);
            AddValidation(InputWeight, weightConditions);
            AddValidation(InputCountry, countryConditions);
        }

    }
}
