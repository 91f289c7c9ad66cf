// Stand-in for the Sign in with Apple plugin's LoginOptions: the account details a login asks for.
using System;

namespace AppleAuth.Enums
{
    [Flags]
    public enum LoginOptions
    {
        IncludeFullName = 1,
        IncludeEmail = 2
    }
}
