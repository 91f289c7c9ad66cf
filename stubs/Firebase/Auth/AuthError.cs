// Stand-in for Firebase Auth's AuthError: why the sign-in service refused, as FirebaseException.ErrorCode.
namespace Firebase.Auth
{
    public enum AuthError
    {
        AccountExistsWithDifferentCredentials = 1,
        EmailAlreadyInUse,
        InvalidCredential,
        InvalidEmail,
        MissingEmail,
        MissingPassword,
        TooManyRequests,
        UserDisabled,
        UserNotFound,
        WeakPassword,
        WrongPassword
    }
}
