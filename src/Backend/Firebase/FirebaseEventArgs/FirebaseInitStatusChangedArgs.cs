/*
 * Event data carrying the new init status, sent each time FirebaseAuthAdapter changes its status.
 */
using System;

namespace Sydenor.Backend.Firebase.FirebaseEventArgs
{
    public class FirebaseInitStatusChangedArgs : EventArgs
    {
        public FirebaseInitStatusChangedArgs(FirebaseAuthInitStatus initStatus) => InitStatus = initStatus;
        public FirebaseAuthInitStatus InitStatus { get; }
    }
}
