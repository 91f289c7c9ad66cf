namespace Sydenor.Backend.Firebase
{
    /// <summary>
    /// Stage of the Firebase Auth set-up; sign-in needs Initialized.
    /// </summary>
    public enum FirebaseAuthInitStatus
    {
        Uninitialized,
        Initializing,
        Initialized,
        Fixing,
        MissingDependency,
        InternalError
    }
}
