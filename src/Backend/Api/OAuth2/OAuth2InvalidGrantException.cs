namespace Sydenor.Backend.Api.OAuth2
{
    /// <summary>
    /// The user's grant (token or credentials) was refused; the user must sign in again, or reset
    /// the password when PasswordResetRequired is set.
    /// </summary>
    public class OAuth2InvalidGrantException : ApiException
    {
        public bool PasswordResetRequired { get; }

        public OAuth2InvalidGrantException(string message, bool passwordResetRequired = false) : base(message)
        {
            PasswordResetRequired = passwordResetRequired;
        }
    }
}
