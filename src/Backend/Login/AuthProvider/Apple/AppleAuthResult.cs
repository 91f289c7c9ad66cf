/*
 * Immutable outcome of a Sign in with Apple attempt: identity token and authorization code bytes,
 * the raw nonce, and a status that defaults to Success.
 */
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Login.AuthProvider.Apple
{
    public class AppleAuthResult
    {
        public byte[] IdentityToken { get; }
        
        public byte[] AuthorizationCode { get; }
        
        public string RawNonce { get; }
        
        public SignInWithAppleStatus Status { get; }

        public AppleAuthResult(byte[] identityToken,
            byte[] authorizationCode,
            string rawNonce, 
            SignInWithAppleStatus status = SignInWithAppleStatus.Success)
        {
            IdentityToken = identityToken;
            AuthorizationCode = authorizationCode;
            RawNonce = rawNonce;
            Status = status;
        }
        
        /// <summary>
        /// Status-only result for unsupported, cancelled or failed attempts; tokens and nonce stay
        /// null.
        /// </summary>
        public AppleAuthResult(SignInWithAppleStatus status) : this(null, null, null, status) {}
    }
}
