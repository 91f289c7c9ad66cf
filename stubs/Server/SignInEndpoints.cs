// Part of the servers' stand-in: sign-in - the accounts of the sign-in service stand-in
// (stubs/Firebase), the legacy API's OAuth2 token endpoint, and the gateway's persist, restore and
// email check.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Sydenor.Server
{
    public static class SignInEndpoints
    {
        private const int MinPasswordLength = 6;

        public static void Map(IEndpointRouteBuilder endpoints, DataStore data, TokenIssuer tokens)
        {
            MapSignInService(endpoints, data, tokens);
            MapOAuth2(endpoints, data, tokens);

            // Firebase/GatewayApiOperation/UserPersistApiGatewayOperation.cs: a token that
            // restores the signed-in user later, {"persistenceToken": "..."}.
            endpoints.MapPost("/auth/persist", (HttpContext context) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                return WireFormat.Json(new JsonObject { ["persistenceToken"] = data.NewPersistenceToken(IdOf(data, user)) });
            });

            // Firebase/GatewayApiOperation/UserRestoreApiGatewayOperation.cs: ?token= a persistence
            // token; answers {"CustomToken": "..."} for the sign-in service, 404 for an unknown token.
            endpoints.MapGet("/auth/restore", (HttpContext context) =>
            {
                JsonObject user = data.UserOfPersistenceToken(context.Request.Query["token"]);
                if (user == null)
                {
                    return ApiErrors.NotFound("Persistence token not known");
                }
                return WireFormat.Json(new JsonObject { ["CustomToken"] = tokens.CustomTokenFor(user) });
            });

            // Login/CheckUserEmailApiGatewayOperation.cs: GET ?email=, or POST {"email": ...};
            // answers {"isRegistered": bool}. No user token needed.
            endpoints.MapGet("/auth/email", (HttpContext context) =>
                IsRegistered(data, context.Request.Query["email"]));
            endpoints.MapPost("/auth/email", async (HttpContext context) =>
            {
                JsonObject body = await WireFormat.ReadJsonAsync(context.Request);
                return IsRegistered(data, Text(body, "email"));
            });
        }

        /// <summary>
        /// The sign-in service that stubs/Firebase calls: JSON bodies; a session answer is
        /// {"idToken", "refreshToken", "expiresIn", "localId", "email"}; a refusal is 400
        /// {"code": 400, "message": REASON} with REASON one of EMAIL_EXISTS, INVALID_EMAIL,
        /// WEAK_PASSWORD, EMAIL_NOT_FOUND, INVALID_PASSWORD, USER_DISABLED, INVALID_CUSTOM_TOKEN,
        /// INVALID_REFRESH_TOKEN, INVALID_IDP_RESPONSE.
        /// </summary>
        private static void MapSignInService(IEndpointRouteBuilder endpoints, DataStore data, TokenIssuer tokens)
        {
            // {"email", "password"}: a new account and its user.
            endpoints.MapPost("/firebase/signup", async (HttpContext context) =>
            {
                JsonObject body = await WireFormat.ReadJsonAsync(context.Request);
                string email = Text(body, "email");
                string password = Text(body, "password");
                JsonObject user;
                lock (data.Sync)
                {
                    string reason = CheckNewAccount(data, email, password);
                    if (reason != null)
                    {
                        return Refused(reason);
                    }
                    user = data.CreateUser(email, password);
                }
                return Session(data, tokens, user);
            });

            // {"email", "password"}
            endpoints.MapPost("/firebase/signin", async (HttpContext context) =>
            {
                JsonObject body = await WireFormat.ReadJsonAsync(context.Request);
                JsonObject user = data.FindUserByEmail(Text(body, "email"));
                string reason = CheckCredentials(data, user, Text(body, "password"));
                return reason == null ? Session(data, tokens, user) : Refused(reason);
            });

            // {"token"}: a custom token from /auth/restore.
            endpoints.MapPost("/firebase/signin-custom-token", async (HttpContext context) =>
            {
                JsonObject body = await WireFormat.ReadJsonAsync(context.Request);
                JsonObject user = tokens.UserOfCustomToken(Text(body, "token"));
                if (user == null)
                {
                    return Refused("INVALID_CUSTOM_TOKEN");
                }
                return IsDisabled(data, user) ? Refused("USER_DISABLED") : Session(data, tokens, user);
            });

            // {"providerId", "idToken", "accessToken", "rawNonce"}: sign-in with an outside provider
            // (Apple, Facebook). The stand-in knows only Facebook access tokens that a user holds as
            // "facebookAccessToken"; it refuses every other.
            endpoints.MapPost("/firebase/signin-idp", async (HttpContext context) =>
            {
                JsonObject body = await WireFormat.ReadJsonAsync(context.Request);
                string token = Text(body, "accessToken");
                JsonObject user;
                lock (data.Sync)
                {
                    user = Text(body, "providerId") != "facebook.com" || string.IsNullOrEmpty(token) ? null
                        : data.Users.OfType<JsonObject>().FirstOrDefault(u => (string)u["facebookAccessToken"] == token);
                }
                return user == null ? Refused("INVALID_IDP_RESPONSE") : Session(data, tokens, user);
            });

            // {"refreshToken"}: a new ID token for the same user.
            endpoints.MapPost("/firebase/token", async (HttpContext context) =>
            {
                JsonObject body = await WireFormat.ReadJsonAsync(context.Request);
                JsonObject user = data.UserOfRefreshToken(Text(body, "refreshToken"));
                if (user == null)
                {
                    return Refused("INVALID_REFRESH_TOKEN");
                }
                return IsDisabled(data, user) ? Refused("USER_DISABLED") : Session(data, tokens, user);
            });
        }

        /// <summary>
        /// Api/OAuth2/OAuth2Client.cs and Login/ApiOperations: the legacy API's token endpoint. A
        /// form POST (grant_type password with username and password, or refresh_token with
        /// refresh_token; client_id, client_secret, scope=login) answers 200 with access_token,
        /// refresh_token, expires_in (at least 3600: the program keeps a token one hour) and
        /// token_type Bearer, or 400/401 with {"error", "error_description"}: invalid_client
        /// refuses the app version, invalid_grant the user (PASSWORD_RESET_REQUIRED, or
        /// EMAIL_NOT_FOUND, INVALID_PASSWORD, USER_DISABLED, TOO_MANY_ATTEMPTS_TRY_LATER for
        /// wrong credentials). The access token is an ID token.
        /// </summary>
        private static void MapOAuth2(IEndpointRouteBuilder endpoints, DataStore data, TokenIssuer tokens)
        {
            endpoints.MapPost("/oauth2/access-token", async (HttpContext context) =>
            {
                Dictionary<string, string> form = await WireFormat.ReadParamsAsync(context.Request);
                if (string.IsNullOrEmpty(Get(form, "client_id")))
                {
                    return OAuth2Error(StatusCodes.Status401Unauthorized, "invalid_client", "No client_id");
                }

                JsonObject user;
                switch (Get(form, "grant_type"))
                {
                    case "password":
                        string username = Get(form, "username");
                        user = data.FindUserByEmail(username) ?? data.FindUserByUsername(username);
                        // A user whose "passwordResetRequired" is true must reset the password
                        // before the legacy API gives tokens again.
                        string reason = CheckCredentials(data, user, Get(form, "password"))
                            ?? (IsFlagged(data, user, "passwordResetRequired") ? "PASSWORD_RESET_REQUIRED" : null);
                        if (reason != null)
                        {
                            return OAuth2Error(StatusCodes.Status400BadRequest, "invalid_grant", reason);
                        }
                        break;
                    case "refresh_token":
                        user = data.UserOfRefreshToken(Get(form, "refresh_token"));
                        if (user == null)
                        {
                            return OAuth2Error(StatusCodes.Status400BadRequest, "invalid_grant", "The refresh token is not valid");
                        }
                        if (IsDisabled(data, user))
                        {
                            return OAuth2Error(StatusCodes.Status400BadRequest, "invalid_grant", "USER_DISABLED");
                        }
                        break;
                    default:
                        return OAuth2Error(StatusCodes.Status400BadRequest, "unsupported_grant_type", "Grant types: password, refresh_token");
                }
                return WireFormat.Json(AccessToken(data, tokens, user));
            });
        }

        /// <summary>
        /// {"access_token", "refresh_token", "expires_in", "token_type": "Bearer"} - also the
        /// "accesstoken" of the REST API's sign-up answer.
        /// </summary>
        public static JsonObject AccessToken(DataStore data, TokenIssuer tokens, JsonObject user)
        {
            return new JsonObject
            {
                ["access_token"] = tokens.IdTokenFor(user),
                ["refresh_token"] = data.NewRefreshToken(IdOf(data, user)),
                ["expires_in"] = TokenIssuer.LifetimeSeconds,
                ["token_type"] = "Bearer"
            };
        }

        /// <summary>
        /// The reason a new account cannot have this email and password, null when it can. Call
        /// holding DataStore.Sync, so that no other account takes the email meanwhile.
        /// </summary>
        public static string CheckNewAccount(DataStore data, string email, string password)
        {
            if (!UserProfile.IsEmail(email))
            {
                return "INVALID_EMAIL";
            }
            if (password == null || password.Length < MinPasswordLength)
            {
                return "WEAK_PASSWORD";
            }
            return data.FindUserByEmail(email) != null ? "EMAIL_EXISTS" : null;
        }

        private static string CheckCredentials(DataStore data, JsonObject user, string password)
        {
            if (user == null)
            {
                return "EMAIL_NOT_FOUND";
            }
            lock (data.Sync)
            {
                if ((string)user["password"] != password || password == null)
                {
                    return "INVALID_PASSWORD";
                }
            }
            return IsDisabled(data, user) ? "USER_DISABLED" : null;
        }

        private static bool IsDisabled(DataStore data, JsonObject user)
        {
            return IsFlagged(data, user, "disabled");
        }

        private static bool IsFlagged(DataStore data, JsonObject user, string flag)
        {
            lock (data.Sync)
            {
                return (bool?)user[flag] == true;
            }
        }

        private static IResult Session(DataStore data, TokenIssuer tokens, JsonObject user)
        {
            string uid;
            string email;
            lock (data.Sync)
            {
                uid = (string)user["firebaseUid"];
                email = (string)user["email"];
            }
            return WireFormat.Json(new JsonObject
            {
                ["idToken"] = tokens.IdTokenFor(user),
                ["refreshToken"] = data.NewRefreshToken(IdOf(data, user)),
                ["expiresIn"] = TokenIssuer.LifetimeSeconds,
                ["localId"] = uid,
                ["email"] = email
            });
        }

        private static IResult IsRegistered(DataStore data, string email)
        {
            return WireFormat.Json(new JsonObject { ["isRegistered"] = data.FindUserByEmail(email) != null });
        }

        private static IResult Refused(string reason)
        {
            return ApiErrors.Error(StatusCodes.Status400BadRequest, reason);
        }

        private static IResult OAuth2Error(int status, string error, string description)
        {
            return WireFormat.Json(new JsonObject { ["error"] = error, ["error_description"] = description }, status);
        }

        public static int IdOf(DataStore data, JsonObject user)
        {
            lock (data.Sync)
            {
                return (int)user["id"];
            }
        }

        private static string Text(JsonObject body, string name)
        {
            return body[name] is JsonValue value && value.TryGetValue(out string text) ? text : null;
        }

        private static string Get(Dictionary<string, string> parameters, string name)
        {
            return parameters.TryGetValue(name, out string value) ? value : null;
        }
    }
}
