namespace Sydenor.Backend.Http.UrlProvider
{
    /// <summary>
    /// Pages of the web site that open without signing in.
    /// </summary>
    public enum SydenorComPublicUrl
    {
        PasswordReset,
        SubscriptionCheckout,
        DeactivateAccount,

        /// <summary>
        /// Takes the challenge id.
        /// </summary>
        ChallengeDetails
    }
}
