// Part of the servers' stand-in: the tokens of its sign-in service - ID tokens (also the OAuth2
// access tokens) and custom tokens, as JWTs signed with a key of this server.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Sydenor.Server
{
    /// <summary>
    /// A token is header.payload.signature, each part base64url; the signature is HMAC-SHA256 with a
    /// key made when the server starts, so tokens of an earlier run are refused. An ID token's
    /// payload holds user_id (the account's firebaseUid), email, kind "id", rev (the user's
    /// revocations when issued), iat and exp; a custom
    /// token's holds uid, kind "custom" and exp. Both last an hour.
    /// </summary>
    public class TokenIssuer
    {
        public const int LifetimeSeconds = 3600;

        private const string IdKind = "id";
        private const string CustomKind = "custom";

        private static readonly string Header = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));

        private readonly byte[] key = RandomNumberGenerator.GetBytes(32);
        private readonly DataStore data;

        public TokenIssuer(DataStore data)
        {
            this.data = data;
        }

        public string IdTokenFor(JsonObject user)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            lock (data.Sync)
            {
                return Sign(new JsonObject
                {
                    ["user_id"] = (string)user["firebaseUid"],
                    ["sub"] = (string)user["firebaseUid"],
                    ["email"] = (string)user["email"],
                    ["kind"] = IdKind,
                    ["rev"] = data.Revocations((int)user["id"]),
                    ["iat"] = now,
                    ["exp"] = now + LifetimeSeconds
                });
            }
        }

        public string CustomTokenFor(JsonObject user)
        {
            lock (data.Sync)
            {
                return Sign(new JsonObject
                {
                    ["uid"] = (string)user["firebaseUid"],
                    ["kind"] = CustomKind,
                    ["exp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + LifetimeSeconds
                });
            }
        }

        /// <summary>
        /// The user of a valid, unexpired ID token given as "Authorization: Bearer TOKEN"; null
        /// when there is none, it is refused or its user is gone.
        /// </summary>
        public JsonObject UserOf(HttpRequest request)
        {
            string authorization = request.Headers.Authorization;
            const string prefix = "Bearer ";
            if (authorization == null || !authorization.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            JsonObject payload = Verify(authorization.Substring(prefix.Length).Trim(), IdKind);
            JsonObject user = payload == null ? null : data.FindUserByFirebaseUid((string)payload["user_id"]);
            return user == null || (int?)payload["rev"] != data.Revocations((int)user["id"]) ? null : user;
        }

        /// <summary>
        /// The user of a valid, unexpired custom token, else null.
        /// </summary>
        public JsonObject UserOfCustomToken(string token)
        {
            JsonObject payload = Verify(token, CustomKind);
            return payload == null ? null : data.FindUserByFirebaseUid((string)payload["uid"]);
        }

        /// <summary>
        /// The answer to a request whose user token is missing or refused: 401 with an OAuth2
        /// invalid_grant, which makes the client renew its token and try once more.
        /// </summary>
        public static IResult Unauthorized()
        {
            var body = new JsonObject
            {
                ["code"] = StatusCodes.Status401Unauthorized,
                ["message"] = "The user token is missing, invalid or expired",
                ["error"] = "invalid_grant",
                ["error_description"] = "The user token is missing, invalid or expired"
            };
            return Results.Text(body.ToJsonString(), "application/json", statusCode: StatusCodes.Status401Unauthorized);
        }

        private string Sign(JsonObject payload)
        {
            string unsigned = Header + "." + Base64Url(Encoding.UTF8.GetBytes(payload.ToJsonString()));
            return unsigned + "." + Base64Url(HMACSHA256.HashData(key, Encoding.ASCII.GetBytes(unsigned)));
        }

        private JsonObject Verify(string token, string kind)
        {
            string[] parts = token?.Split('.');
            if (parts == null || parts.Length != 3 || parts[0] != Header)
            {
                return null;
            }
            byte[] expected = HMACSHA256.HashData(key, Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]));
            byte[] signature;
            JsonObject payload;
            try
            {
                signature = FromBase64Url(parts[2]);
                payload = JsonNode.Parse(FromBase64Url(parts[1])) as JsonObject;
            }
            catch (Exception e) when (e is FormatException || e is JsonException)
            {
                return null;
            }
            if (payload == null || !CryptographicOperations.FixedTimeEquals(expected, signature)
                || (string)payload["kind"] != kind
                || ((long?)payload["exp"] ?? 0) <= DateTimeOffset.UtcNow.ToUnixTimeSeconds())
            {
                return null;
            }
            return payload;
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] FromBase64Url(string text)
        {
            string base64 = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }
    }
}
