namespace Sydenor.UI.Login
{
    /// <summary>
    /// The way a user signs in or up, as reported by the login and signup events.
    /// </summary>
    public enum LoginType
    {
        CredentialsLogin,
        CredentialsSignUp,
        Facebook,
        Apple
    }
}
