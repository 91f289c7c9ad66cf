// Stand-in for Firebase Auth's FacebookAuthProvider: a credential from a Facebook access token.
namespace Firebase.Auth
{
    public static class FacebookAuthProvider
    {
        private const string ProviderId = "facebook.com";

        public static Credential GetCredential(string accessToken)
        {
            return new Credential(ProviderId, null, null, accessToken);
        }
    }
}
