// Part of the servers' stand-in: the avatar service on the API gateway.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Sydenor.Server
{
    /// <summary>
    /// Avatar/Api/*.cs and the parts file of Avatar/CacheItemProvider/AvatarPartsCacheItemProvider.cs.
    /// A setup is {"userColor", "usedParts": [{"id", "category", "color"}]}, one part a category;
    /// a user without one wears the first preset. Colours come as the JSON body {"payload": "#hex"}.
    /// All but the parts file need the user's token.
    /// </summary>
    public static class AvatarEndpoints
    {
        public static void Map(IEndpointRouteBuilder endpoints, DataStore data, TokenIssuer tokens)
        {
            // The parts file: [{"id", "category", "prefabId", "legacyId", "materialIds",
            // "compatibleParts"}].
            endpoints.MapGet("/avatars/parts", () =>
            {
                lock (data.Sync)
                {
                    return WireFormat.Json(new JsonArray(Parts(data)
                        .Select(p => (JsonNode)Pick(p, "id", "category", "prefabId", "legacyId", "materialIds", "compatibleParts"))
                        .ToArray()));
                }
            });

            // GetAllCategoriesApiOperation.cs: [{"id", "categoryType", "title"}].
            endpoints.MapGet("/avatars/parts/categories", (HttpContext context) => WithUser(context, data, tokens,
                user => WireFormat.Json(data.Avatar["categories"].DeepClone())));

            // GetUserCategoryPartsApiOperation.cs: the parts of the category, [{"id", "title",
            // "description", "colorGradient", "colors"}].
            endpoints.MapGet("/avatars/parts/categories/{categoryId}", (HttpContext context, string categoryId) => WithUser(context, data, tokens, user =>
            {
                if (!data.Avatar["categories"].AsArray().Any(c => (string)c["id"] == categoryId))
                {
                    return ApiErrors.NotFound("No avatar category " + categoryId);
                }
                return WireFormat.Json(new JsonArray(Parts(data).Where(p => (string)p["category"] == categoryId)
                    .Select(p => (JsonNode)Pick(p, "id", "title", "description", "colorGradient", "colors"))
                    .ToArray()));
            }));

            // GetUserAvatarPresetsApiOperation.cs: [{"id", "title", "description", "icon", "parts"}].
            endpoints.MapGet("/avatars/presets", (HttpContext context) => WithUser(context, data, tokens,
                user => WireFormat.Json(data.Avatar["presets"].DeepClone())));

            // SetUserPresetApiOperation.cs: the user wears the preset's parts, in the payload's
            // colour.
            endpoints.MapPut("/avatars/presets/{presetId}", (HttpContext context, string presetId) => WithPayloadAsync(context, data, tokens, (user, color) =>
            {
                JsonObject preset = data.Avatar["presets"].AsArray().OfType<JsonObject>().FirstOrDefault(p => (string)p["id"] == presetId);
                if (preset == null)
                {
                    return ApiErrors.NotFound("No avatar preset " + presetId);
                }
                user["avatarSetup"] = new JsonObject
                {
                    ["userColor"] = color,
                    ["usedParts"] = preset["parts"].DeepClone()
                };
                return WireFormat.Json(JsonValue.Create(true));
            }));

            // GetUserAvatarSetupApiOperation.cs: the setup of any user.
            endpoints.MapGet("/avatars/{firebaseUid}", (HttpContext context, string firebaseUid) => WithUser(context, data, tokens, user =>
            {
                JsonObject owner = data.FindUserByFirebaseUid(firebaseUid);
                return owner == null ? ApiErrors.NotFound("No user " + firebaseUid) : WireFormat.Json(SetupOf(data, owner).DeepClone());
            }));

            // SetUserAvatarPartApiOperation.cs: the user wears the part, in the payload's colour,
            // in place of the category's part; answers the setup.
            endpoints.MapPost("/avatars/parts/{partId}", (HttpContext context, string partId) => WithPayloadAsync(context, data, tokens, (user, color) =>
            {
                JsonObject part = Parts(data).OfType<JsonObject>().FirstOrDefault(p => (string)p["id"] == partId);
                if (part == null)
                {
                    return ApiErrors.NotFound("No avatar part " + partId);
                }
                JsonObject setup = SetupOf(data, user);
                JsonArray used = setup["usedParts"].AsArray();
                used.Remove(used.FirstOrDefault(p => (string)p["category"] == (string)part["category"]));
                used.Add(new JsonObject { ["id"] = partId, ["category"] = (string)part["category"], ["color"] = color });
                return WireFormat.Json(setup.DeepClone());
            }));

            // UpdateUserAvatarPartApiOperation.cs: a new colour for a part the user wears.
            endpoints.MapPut("/avatars/parts/{partId}", (HttpContext context, string partId) => WithPayloadAsync(context, data, tokens, (user, color) =>
            {
                JsonNode part = SetupOf(data, user)["usedParts"].AsArray().FirstOrDefault(p => (string)p["id"] == partId);
                if (part == null)
                {
                    return ApiErrors.NotFound("The user does not wear avatar part " + partId);
                }
                part["color"] = color;
                return WireFormat.Json(JsonValue.Create(true));
            }));
        }

        private static JsonArray Parts(DataStore data)
        {
            return data.Avatar["parts"].AsArray();
        }

        /// <summary>
        /// The user's own setup, made from the first preset when the user has none; call under the
        /// data's lock.
        /// </summary>
        private static JsonObject SetupOf(DataStore data, JsonObject user)
        {
            if (!(user["avatarSetup"] is JsonObject setup))
            {
                JsonNode preset = data.Avatar["presets"][0];
                setup = new JsonObject { ["userColor"] = null, ["usedParts"] = preset["parts"].DeepClone() };
                user["avatarSetup"] = setup;
            }
            return setup;
        }

        private static JsonObject Pick(JsonNode source, params string[] fields)
        {
            var picked = new JsonObject();
            foreach (string field in fields)
            {
                picked[field] = source[field]?.DeepClone();
            }
            return picked;
        }

        private static IResult WithUser(HttpContext context, DataStore data, TokenIssuer tokens, Func<JsonObject, IResult> action)
        {
            JsonObject user = tokens.UserOf(context.Request);
            if (user == null)
            {
                return TokenIssuer.Unauthorized();
            }
            lock (data.Sync)
            {
                return action(user);
            }
        }

        private static async Task<IResult> WithPayloadAsync(HttpContext context, DataStore data, TokenIssuer tokens, Func<JsonObject, string, IResult> action)
        {
            JsonObject user = tokens.UserOf(context.Request);
            if (user == null)
            {
                return TokenIssuer.Unauthorized();
            }
            JsonObject body = await WireFormat.ReadJsonAsync(context.Request);
            string color = body["payload"] is JsonValue value && value.TryGetValue(out string text) ? text : null;
            if (string.IsNullOrEmpty(color))
            {
                return ApiErrors.Error(StatusCodes.Status400BadRequest, "No colour given");
            }
            lock (data.Sync)
            {
                return action(user, color);
            }
        }
    }
}
