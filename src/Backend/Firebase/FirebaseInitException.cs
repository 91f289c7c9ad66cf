/*
 * Thrown by FirebaseAuthAdapter's sign-in methods when the status is not Initialized. It carries
 * that status for logging.
 */
using System;

namespace Sydenor.Backend.Firebase
{
    public class FirebaseInitException : Exception
    {
        public FirebaseInitException(FirebaseAuthInitStatus status) => InitStatus = status;
        public FirebaseAuthInitStatus InitStatus { get; }
    }
}
