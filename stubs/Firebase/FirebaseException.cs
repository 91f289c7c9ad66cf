// Stand-in for Firebase's FirebaseException: a refusal of the sign-in service, with its
// Firebase.Auth.AuthError as ErrorCode (0 when the service's reason has no AuthError).
using System;

namespace Firebase
{
    public class FirebaseException : Exception
    {
        public FirebaseException(int errorCode) : this(errorCode, "Firebase error " + errorCode)
        {
        }

        public FirebaseException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }
}
