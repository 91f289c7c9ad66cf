/*
 * Outcome of a Facebook sign-in: the parameterless constructor means failure with an empty token,
 * the string constructor means success with that token.
 */
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Login.AuthProvider.Facebook
{
    public class FacebookAuthResult
    {
        public bool Success { get; }
        
        public string AccessToken { get; }
        
        public FacebookAuthResult() : this(false, string.Empty) { }
        
        public FacebookAuthResult(string accessToken) : this(true, accessToken) { }
        
        public FacebookAuthResult(bool success, string accessToken)
        {
            Success = success;
            AccessToken = accessToken;
        }
    }
}
