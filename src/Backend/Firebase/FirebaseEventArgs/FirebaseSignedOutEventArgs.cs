/*
 * Event data for FirebaseAuthAdapter's sign-out event; it carries no fields.
 */
using System;

namespace Sydenor.Backend.Firebase.FirebaseEventArgs
{
    public class FirebaseSignedOutEventArgs : EventArgs
    {
        public FirebaseSignedOutEventArgs() { }
    }
}
