// Stand-in for Firebase Auth's FirebaseUser: the signed-in account of the sign-in service, whose ID
// token the service renews.
using System;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Firebase.Auth
{
    public sealed class FirebaseUser
    {
        /// <summary>
        /// A token this close to its expiry is renewed even without forceRefresh.
        /// </summary>
        private static readonly TimeSpan RenewBefore = TimeSpan.FromMinutes(5);

        private readonly object sync = new object();
        private SignInSession session;

        internal FirebaseUser(SignInSession session)
        {
            this.session = session;
        }

        internal string UserId
        {
            get { return Session.UserId; }
        }

        public string Email
        {
            get { return Session.Email; }
        }

        /// <summary>
        /// The service signs in only with an email, a token or a provider, never anonymously.
        /// </summary>
        public bool IsAnonymous
        {
            get { return false; }
        }

        private SignInSession Session
        {
            get
            {
                lock (sync)
                {
                    return session;
                }
            }
        }

        /// <summary>
        /// The ID token (a JWT): the one held while it has more than five minutes left, unless
        /// forceRefresh; otherwise a new one for the session's refresh token.
        /// </summary>
        public async Task<string> TokenAsync(bool forceRefresh)
        {
            SignInSession current = Session;
            if (!forceRefresh && current.ExpiresAtUtc - DateTime.UtcNow > RenewBefore)
            {
                return current.IdToken;
            }
            SignInSession renewed = await SignInService.PostAsync("token", new JsonObject { ["refreshToken"] = current.RefreshToken });
            Update(renewed);
            return renewed.IdToken;
        }

        internal void Update(SignInSession newSession)
        {
            lock (sync)
            {
                session = newSession;
            }
        }
    }
}
