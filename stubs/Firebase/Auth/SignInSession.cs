// Part of the Firebase Auth stand-in: one answer of the sign-in service - who signed in and the
// tokens of that session.
using System;

namespace Firebase.Auth
{
    internal sealed class SignInSession
    {
        public SignInSession(string userId, string email, string idToken, string refreshToken, DateTime expiresAtUtc)
        {
            UserId = userId;
            Email = email;
            IdToken = idToken;
            RefreshToken = refreshToken;
            ExpiresAtUtc = expiresAtUtc;
        }

        public string UserId { get; }

        public string Email { get; }

        public string IdToken { get; }

        public string RefreshToken { get; }

        public DateTime ExpiresAtUtc { get; }
    }
}
