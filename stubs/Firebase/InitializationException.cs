// Stand-in for Firebase's InitializationException: creating the app failed for want of its
// dependencies. The stand-in has none, so it never throws one.
using System;

namespace Firebase
{
    public class InitializationException : Exception
    {
    }
}
