// Part of the Firebase Auth stand-in: its calls to the sign-in service of the servers' stand-in
// (stubs/Server/SignInEndpoints.cs), over HTTP at FirebaseApp.ServiceUrl.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Firebase.Auth
{
    /// <summary>
    /// POSTs a JSON body to ServiceUrl + "firebase/" + path. A session answer is {"idToken",
    /// "refreshToken", "expiresIn", "localId", "email"}; a refusal is an error status with
    /// {"code", "message": REASON}, thrown as a FirebaseException with the AuthError of REASON.
    /// </summary>
    internal static class SignInService
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private static readonly Dictionary<string, AuthError> ErrorOfReason = new Dictionary<string, AuthError>
        {
            ["EMAIL_EXISTS"] = AuthError.EmailAlreadyInUse,
            ["INVALID_EMAIL"] = AuthError.InvalidEmail,
            ["WEAK_PASSWORD"] = AuthError.WeakPassword,
            ["EMAIL_NOT_FOUND"] = AuthError.UserNotFound,
            ["INVALID_PASSWORD"] = AuthError.WrongPassword,
            ["USER_DISABLED"] = AuthError.UserDisabled,
            ["TOO_MANY_ATTEMPTS_TRY_LATER"] = AuthError.TooManyRequests,
            ["INVALID_CUSTOM_TOKEN"] = AuthError.InvalidCredential,
            ["INVALID_REFRESH_TOKEN"] = AuthError.InvalidCredential,
            ["INVALID_IDP_RESPONSE"] = AuthError.InvalidCredential
        };

        public static async Task<SignInSession> PostAsync(string path, JsonObject body)
        {
            // Unlike Firebase's SDK, which reaches Google's sign-in service on its own, this stub
            // has no address until the host sets ServiceUrl, and every call fails without it.
            Uri serviceUrl = FirebaseApp.ServiceUrl
                ?? throw new InvalidOperationException("The sign-in service's address, Firebase.FirebaseApp.ServiceUrl, is not set.");
            string baseUrl = serviceUrl.AbsoluteUri.EndsWith("/") ? serviceUrl.AbsoluteUri : serviceUrl.AbsoluteUri + "/";
            var uri = new Uri(new Uri(baseUrl), "firebase/" + path);

            using (var content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json"))
            using (HttpResponseMessage response = await Http.PostAsync(uri, content).ConfigureAwait(false))
            {
                string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                JsonObject answer = Parse(text);
                if (!response.IsSuccessStatusCode)
                {
                    string reason = Text(answer, "message") ?? response.ReasonPhrase;
                    // A reason that is missing or not in the table gives ErrorCode 0, which no
                    // AuthError has.
                    int errorCode = reason != null && ErrorOfReason.TryGetValue(reason, out AuthError error) ? (int)error : 0;
                    throw new FirebaseException(errorCode, "Sign-in service: " + (int)response.StatusCode + " " + reason);
                }
                if (answer == null || Text(answer, "idToken") == null)
                {
                    throw new FirebaseException(0, "Sign-in service: no session in the answer");
                }
                // An expiresIn that is missing or not a JSON integer, such as "3600" sent as a
                // string, falls back to 3600 seconds.
                return new SignInSession(
                    Text(answer, "localId"),
                    Text(answer, "email"),
                    Text(answer, "idToken"),
                    Text(answer, "refreshToken"),
                    DateTime.UtcNow.AddSeconds(answer["expiresIn"] is JsonValue expiresIn && expiresIn.TryGetValue(out int seconds) ? seconds : 3600));
            }
        }

        private static JsonObject Parse(string text)
        {
            try
            {
                return string.IsNullOrEmpty(text) ? null : JsonNode.Parse(text) as JsonObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static string Text(JsonObject json, string name)
        {
            return json?[name] is JsonValue value && value.TryGetValue(out string text) ? text : null;
        }
    }
}
