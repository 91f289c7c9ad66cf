// Stand-in for Firebase Auth's FirebaseAuth: signs in against the accounts of the servers' stand-in
// (see FirebaseApp.ServiceUrl) and keeps the signed-in user in memory for this run.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Firebase.Auth
{
    /// <summary>
    /// Every sign-in resolves to the signed-in FirebaseUser, or fails with a FirebaseException
    /// (refused: its AuthError as ErrorCode), an HttpRequestException (service not reached) or an
    /// InvalidOperationException (no ServiceUrl). StateChanged is raised, on the caller's
    /// synchronization context, when the signed-in account changes: another account signs in or
    /// the user signs out. Signing in again to the same account keeps the same FirebaseUser.
    /// </summary>
    public sealed class FirebaseAuth
    {
        private static readonly Dictionary<FirebaseApp, FirebaseAuth> Instances = new Dictionary<FirebaseApp, FirebaseAuth>();

        private FirebaseAuth()
        {
        }

        public event EventHandler StateChanged;

        public FirebaseUser CurrentUser { get; private set; }

        /// <summary>
        /// One instance per app.
        /// </summary>
        public static FirebaseAuth GetAuth(FirebaseApp app)
        {
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }
            lock (Instances)
            {
                if (!Instances.TryGetValue(app, out FirebaseAuth auth))
                {
                    auth = new FirebaseAuth();
                    Instances[app] = auth;
                }
                return auth;
            }
        }

        public Task<FirebaseUser> SignInWithEmailAndPasswordAsync(string email, string password)
        {
            return RefuseEmpty(email, password) ?? SignInAsync("signin", new JsonObject { ["email"] = email, ["password"] = password });
        }

        public Task<FirebaseUser> CreateUserWithEmailAndPasswordAsync(string email, string password)
        {
            return RefuseEmpty(email, password) ?? SignInAsync("signup", new JsonObject { ["email"] = email, ["password"] = password });
        }

        public Task<FirebaseUser> SignInWithCustomTokenAsync(string token)
        {
            return SignInAsync("signin-custom-token", new JsonObject { ["token"] = token });
        }

        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }
            return SignInAsync("signin-idp", new JsonObject
            {
                ["providerId"] = credential.ProviderId,
                ["idToken"] = credential.IdToken,
                ["rawNonce"] = credential.RawNonce,
                ["accessToken"] = credential.AccessToken
            });
        }

        public void SignOut()
        {
            if (CurrentUser == null)
            {
                return;
            }
            CurrentUser = null;
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The service is not asked when the email or the password is empty: the sign-in fails at
        /// once with MissingEmail or MissingPassword. Null when both are given.
        /// </summary>
        private static Task<FirebaseUser> RefuseEmpty(string email, string password)
        {
            if (string.IsNullOrEmpty(email))
            {
                return Task.FromException<FirebaseUser>(new FirebaseException((int)AuthError.MissingEmail, "Empty email is not allowed."));
            }
            if (string.IsNullOrEmpty(password))
            {
                return Task.FromException<FirebaseUser>(new FirebaseException((int)AuthError.MissingPassword, "Empty password is not allowed."));
            }
            return null;
        }

        private async Task<FirebaseUser> SignInAsync(string path, JsonObject body)
        {
            SignInSession session = await SignInService.PostAsync(path, body);
            FirebaseUser current = CurrentUser;
            if (current != null && current.UserId == session.UserId)
            {
                current.Update(session);
                return current;
            }
            var user = new FirebaseUser(session);
            CurrentUser = user;
            StateChanged?.Invoke(this, EventArgs.Empty);
            return user;
        }
    }
}
