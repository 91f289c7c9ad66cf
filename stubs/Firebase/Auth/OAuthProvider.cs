// Stand-in for Firebase Auth's OAuthProvider: a credential of an OAuth sign-in provider (e.g. "apple.com").
namespace Firebase.Auth
{
    public static class OAuthProvider
    {
        public static Credential GetCredential(string providerId, string idToken, string rawNonce, string accessToken)
        {
            return new Credential(providerId, idToken, rawNonce, accessToken);
        }
    }
}
