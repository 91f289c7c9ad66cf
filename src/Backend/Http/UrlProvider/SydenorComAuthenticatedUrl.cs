namespace Sydenor.Backend.Http.UrlProvider
{
    /// <summary>
    /// Pages of the web site that open signed in as the app's user.
    /// </summary>
    public enum SydenorComAuthenticatedUrl
    {
        SubscriptionCheckout,
        ConnectedApps,
        DeactivateAccount,

        /// <summary>
        /// Takes the challenge id.
        /// </summary>
        ChallengeDetails
    }
}
