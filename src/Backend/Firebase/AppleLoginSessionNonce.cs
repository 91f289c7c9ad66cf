/*
 * Holds a nonce and its raw form as read-only properties that are set once in the constructor.
 */
namespace Sydenor.Backend.Firebase
{
    public class AppleLoginSessionNonce
    {
        public string Nonce { get; }

        public string RawNonce { get; }

        public AppleLoginSessionNonce(string nonce, string rawNonce)
        {
            Nonce = nonce;
            RawNonce = rawNonce;
        }
    }
}
