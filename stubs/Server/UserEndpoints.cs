// Part of the servers' stand-in: the user's profile and account on the REST API (under ApiUrl) and
// the gateway's segmentation answers.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Sydenor.Server
{
    /// <summary>
    /// The legacy REST API as the program's ApiOperation&lt;T&gt; calls it: ApiUrl joined with the
    /// operation's Uri; parameters as the query string (GET, DELETE) or an
    /// application/x-www-form-urlencoded body (POST, PUT), percent-encoded UTF-8. Success is a 2xx
    /// whose body is the JSON result itself (an empty body is a null result); failure a non-2xx
    /// with {"code": int, "message": string}. All but sign-up and the username check need the
    /// user's ID token as Bearer; a 401 makes the program renew it and send once more.
    /// </summary>
    public static class UserEndpoints
    {
        /// <summary>
        /// The API's error code for an email that another account has.
        /// </summary>
        private const int DuplicateEmailCode = 4081;

        private const double FtpPerKilogram = 2.5;

        public static void Map(IEndpointRouteBuilder endpoints, DataStore data, TokenIssuer tokens)
        {
            // User/ApiOperationGetUser.cs: the signed-in user's profile (deviceid, devicename and
            // subscriptionversion are accepted and not needed).
            endpoints.MapGet("/user/profile", (HttpContext context) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                lock (data.Sync)
                {
                    return WireFormat.Json(UserProfile.ToWire(user));
                }
            });

            // User/ApiOperationPostUser.cs and Login/ApiOperationSignUp.cs: a new account from
            // username, email, password and profile fields; answers {"accesstoken": {...},
            // "userprofile": {...}}.
            endpoints.MapPost("/user/profile", (Func<HttpContext, Task<IResult>>)(context => SignUpAsync(context, data, tokens)));
            endpoints.MapPost("/user/signin/create", (Func<HttpContext, Task<IResult>>)(context => SignUpAsync(context, data, tokens)));

            // User/ApiOperationPutUser.cs: changes the profile; answers its new lastupdate.
            endpoints.MapPut("/user/profile", async (HttpContext context) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                Dictionary<string, string> parameters = await WireFormat.ReadParamsAsync(context.Request);
                lock (data.Sync)
                {
                    IResult conflict = CheckUnique(data, user, parameters);
                    if (conflict != null)
                    {
                        return conflict;
                    }
                    string problem = UserProfile.Apply(user, parameters);
                    if (problem != null)
                    {
                        return ApiErrors.Error(StatusCodes.Status400BadRequest, problem);
                    }
                    return WireFormat.Json(JsonValue.Create((long)user["lastUpdate"]));
                }
            });

            // Login/ApiOperationUsernameAvailability.cs: ?username=; true when no other account has
            // it.
            endpoints.MapGet("/user/nickavailable", (HttpContext context) =>
            {
                string username = context.Request.Query["username"];
                JsonObject user = tokens.UserOf(context.Request);
                JsonObject owner = string.IsNullOrWhiteSpace(username) ? null : data.FindUserByUsername(username);
                bool available = !string.IsNullOrWhiteSpace(username) && (owner == null || owner == user);
                return WireFormat.Json(JsonValue.Create(available));
            });

            // User/ApiOperationGetEstimatedUserFtp.cs: an FTP estimate in watts; with no rides to
            // go by, from the user's weight.
            endpoints.MapGet("/user/ftpreckoning", (HttpContext context) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                double weight;
                lock (data.Sync)
                {
                    weight = (double?)user["weight"] ?? 75;
                }
                int ftp = Math.Clamp((int)Math.Round(weight * FtpPerKilogram), 50, 500);
                return WireFormat.Json(JsonValue.Create(ftp));
            });

            // Login/ApiOperationActivateAccount.cs: the profile is set up; the account becomes
            // active.
            endpoints.MapPut("/user/socials/activateaccount", (HttpContext context) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                lock (data.Sync)
                {
                    user["active"] = true;
                    user["accountSet"] = true;
                    UserProfile.Touch(user);
                }
                return WireFormat.Json(JsonValue.Create(true));
            });

            // Onboarding/ApiOperation/SaveSegmentationAnswersFormApiGatewayOperation.cs: the
            // onboarding survey's answers as JSON; kept with the user, whose segmentation is then
            // done. 204.
            endpoints.MapPost("/user/segmentation", async (HttpContext context) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                JsonObject answers = await WireFormat.ReadJsonAsync(context.Request);
                lock (data.Sync)
                {
                    user["segmentation"] = answers;
                    user["segmentationDone"] = true;
                    UserProfile.Touch(user);
                }
                return Results.NoContent();
            });
        }

        private static async Task<IResult> SignUpAsync(HttpContext context, DataStore data, TokenIssuer tokens)
        {
            Dictionary<string, string> parameters = await WireFormat.ReadParamsAsync(context.Request);
            parameters.TryGetValue("email", out string email);
            parameters.TryGetValue("password", out string password);
            JsonObject user;
            lock (data.Sync)
            {
                if (data.FindUserByEmail(email) != null)
                {
                    return WireFormat.Error(StatusCodes.Status400BadRequest, DuplicateEmailCode, "Duplicate entry: the email is registered already");
                }
                string reason = SignInEndpoints.CheckNewAccount(data, email, password);
                if (reason != null)
                {
                    return ApiErrors.Error(StatusCodes.Status400BadRequest, reason);
                }
                IResult conflict = CheckUnique(data, null, parameters);
                if (conflict != null)
                {
                    return conflict;
                }
                user = data.CreateUser(email, password);
                string problem = UserProfile.Apply(user, parameters);
                if (problem != null)
                {
                    data.Users.Remove(user);
                    return ApiErrors.Error(StatusCodes.Status400BadRequest, problem);
                }
            }

            JsonObject accessToken = SignInEndpoints.AccessToken(data, tokens, user);
            lock (data.Sync)
            {
                return WireFormat.Json(new JsonObject
                {
                    ["accesstoken"] = accessToken,
                    ["userprofile"] = UserProfile.ToWire(user)
                });
            }
        }

        /// <summary>
        /// A 400 answer when the email or username given belongs to another account than user.
        /// </summary>
        private static IResult CheckUnique(DataStore data, JsonObject user, Dictionary<string, string> parameters)
        {
            if (parameters.TryGetValue("email", out string email) && !string.IsNullOrWhiteSpace(email))
            {
                JsonObject owner = data.FindUserByEmail(email);
                if (owner != null && owner != user)
                {
                    return WireFormat.Error(StatusCodes.Status400BadRequest, DuplicateEmailCode, "Duplicate entry: the email is registered already");
                }
            }
            if (parameters.TryGetValue("username", out string username) && !string.IsNullOrWhiteSpace(username))
            {
                JsonObject owner = data.FindUserByUsername(username);
                if (owner != null && owner != user)
                {
                    return ApiErrors.Error(StatusCodes.Status400BadRequest, "The username is taken");
                }
            }
            return null;
        }
    }
}
