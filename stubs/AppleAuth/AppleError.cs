// Part of the Sign in with Apple plugin stand-in: the IAppleError a failed login reports.
using AppleAuth.Interfaces;

namespace AppleAuth
{
    internal sealed class AppleError : IAppleError
    {
        public AppleError(int code, string localizedDescription)
        {
            Code = code;
            LocalizedDescription = localizedDescription;
        }

        public int Code { get; }

        public string LocalizedDescription { get; }
    }
}
