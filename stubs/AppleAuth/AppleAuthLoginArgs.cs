// Stand-in for the Sign in with Apple plugin's AppleAuthLoginArgs: what a login asks Apple for.
using AppleAuth.Enums;

namespace AppleAuth
{
    public struct AppleAuthLoginArgs
    {
        public AppleAuthLoginArgs(LoginOptions options, string nonce)
        {
            Options = options;
            Nonce = nonce;
        }

        public LoginOptions Options { get; }

        /// <summary>
        /// The hashed nonce that Apple puts into the identity token.
        /// </summary>
        public string Nonce { get; }
    }
}
