// Stand-in for Firebase Auth's Credential: what an outside provider (Apple, Facebook) gave, for
// FirebaseAuth.SignInWithCredentialAsync.
using System;

namespace Firebase.Auth
{
    public class Credential : IDisposable
    {
        internal Credential(string providerId, string idToken, string rawNonce, string accessToken)
        {
            ProviderId = providerId;
            IdToken = idToken;
            RawNonce = rawNonce;
            AccessToken = accessToken;
        }

        internal string ProviderId { get; private set; }

        internal string IdToken { get; private set; }

        internal string RawNonce { get; private set; }

        internal string AccessToken { get; private set; }

        /// <summary>
        /// Dispose here only clears the tokens; Firebase's Credential frees a native object.
        /// </summary>
        public void Dispose()
        {
            IdToken = null;
            RawNonce = null;
            AccessToken = null;
        }
    }
}
