/*
 * Checks the login, sign-up and profile validators by passing a dictionary of field values to
 * ValidateAll and then reading each field's message with GetErrorMessage, which is null for a
 * field that passed. The sign-up and profile validators take functions for the current password,
 * the weight bounds and the range message, so changing a captured variable changes the rules
 * between calls.
 */
using System.Collections.Generic;
using Sydenor.Backend;
using Sydenor.UI.Login;
using Sydenor.UI.Login.SignUp;
using Xunit;

namespace Sydenor.Tests.UI.Login
{
    [Collection(ServerCollection.Name)]
    public class InputValidatorTests
    {
        public InputValidatorTests()
        {
            // xUnit builds the class anew for each test, so the bootstrapper runs before every
            // one.
            AppBootstrapper.Init();
        }

        [Fact]
        public void LoginNeedsAnEmailAndAPasswordAndGivesTheFirstFailedRulesMessage()
        {
            var validator = new LoginInputValidator();

            // A blank username counts as missing, and the absent password key counts as empty;
            // each field gets its own message.
            Assert.False(validator.ValidateAll(new Dictionary<string, string> { { "username", " " } }));
            Assert.Equal("Please enter your email.", validator.GetErrorMessage("username"));
            Assert.Equal("Please enter your password.", validator.GetErrorMessage("password"));

            Assert.False(validator.ValidateAll(Inputs("username", "anna.novak", "password", "x")));
            Assert.Equal("Please enter a valid email.", validator.GetErrorMessage("username"));
            // The password only has to be present, so a single character passes login.
            Assert.Null(validator.GetErrorMessage("password"));

            // A single space passes as a password here, while a space as the username failed.
            Assert.True(validator.ValidateAll(Inputs("username", "anna.novak@example.com", "password", " ")));
            Assert.Null(validator.GetErrorMessage("username"));
        }

        [Fact]
        public void SignUpNeedsSixCharactersAndAConfirmationEqualToThePasswordAsTypedNow()
        {
            string password = "12345";
            var validator = new SignupInputValidator(() => password);

            // Five characters fail the length rule, and the confirmation equals the current
            // password, so it has no message.
            Assert.False(validator.ValidateAll(Inputs("email", "a@b.cz", "password", "12345", "confirmPassword", "12345")));
            Assert.Equal("The password must have at least 6 characters.", validator.GetErrorMessage("password"));
            Assert.Null(validator.GetErrorMessage("confirmPassword"));

            // The confirmation is compared with what the function returns when validating, now six
            // characters, so the five typed no longer match.
            password = "123456";
            Assert.False(validator.ValidateAll(Inputs("email", "a@b", "password", "123456", "confirmPassword", "12345")));
            Assert.Equal("Please enter a valid email.", validator.GetErrorMessage("email"));
            Assert.Equal("Passwords do not match.", validator.GetErrorMessage("confirmPassword"));

            Assert.True(validator.ValidateAll(Inputs("email", "a@b.cz", "password", "123456", "confirmPassword", "123456")));
        }

        [Fact]
        public void ProfileNeedsANicknameOfFourToTwentyFiveAllowedCharactersAWeightInItsBoundsAndACountry()
        {
            double max = 150;
            // The weight bounds are 20 to max, read on every call, and the weight's message is the
            // third function's text.
            var validator = new EditProfileInputValidator(() => 20, () => max, () => "range");

            Assert.True(validator.ValidateAll(Inputs("nickname", "abcd", "weight", "150", "country", "Czechia")));
            // Dots, underscores and hyphens are allowed, 6 + 19 = 25 characters is the upper
            // limit, and a one-letter country is enough.
            Assert.True(validator.ValidateAll(Inputs("nickname", "a.b_c-" + new string('x', 19), "weight", "20", "country", "C")));

            // Three characters is too short, 150.1 is over the max of 150, and an empty country
            // fails.
            Assert.False(validator.ValidateAll(Inputs("nickname", "abc", "weight", "150.1", "country", "")));
            Assert.Equal("range", validator.GetErrorMessage("weight"));
            Assert.NotNull(validator.GetErrorMessage("nickname"));
            Assert.NotNull(validator.GetErrorMessage("country"));

            max = 330;
            // With the max at 330, a weight of 330.0 passes, but the space in the nickname does
            // not.
            Assert.False(validator.ValidateAll(Inputs("nickname", "ab cd", "weight", "330.0", "country", "C")));
            Assert.NotNull(validator.GetErrorMessage("nickname"));
            Assert.Null(validator.GetErrorMessage("weight"));
            // 26 characters is one over the limit, and a comma decimal fails as a weight even
            // though 70.5 is in range.
            Assert.False(validator.ValidateAll(Inputs("nickname", new string('x', 26), "weight", "70,5", "country", "C")));
            Assert.NotNull(validator.GetErrorMessage("weight"));
        }

        private static Dictionary<string, string> Inputs(params string[] keysAndValues)
        {
            var inputs = new Dictionary<string, string>();
            // Takes key and value pairs in turn, so the count must be even.
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                inputs[keysAndValues[i]] = keysAndValues[i + 1];
            }
            return inputs;
        }
    }
}
