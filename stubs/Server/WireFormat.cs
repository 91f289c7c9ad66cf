// Part of the servers' stand-in: reads what a request sends - the REST API's query string or form
// body, or the gateway's JSON body - and writes JSON answers.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Sydenor.Server
{
    public static class WireFormat
    {
        /// <summary>
        /// The query string's parameters, with those of an application/x-www-form-urlencoded body
        /// over them.
        /// </summary>
        public static async Task<Dictionary<string, string>> ReadParamsAsync(HttpRequest request)
        {
            var parameters = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> pair in request.Query)
            {
                parameters[pair.Key] = pair.Value.ToString();
            }
            if (request.HasFormContentType)
            {
                IFormCollection form = await request.ReadFormAsync();
                foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> pair in form)
                {
                    parameters[pair.Key] = pair.Value.ToString();
                }
            }
            return parameters;
        }

        /// <summary>
        /// The JSON object of the body; an empty body, or one that is not a JSON object, gives an
        /// empty object.
        /// </summary>
        public static async Task<JsonObject> ReadJsonAsync(HttpRequest request)
        {
            try
            {
                return await JsonNode.ParseAsync(request.Body) as JsonObject ?? new JsonObject();
            }
            catch (JsonException)
            {
                return new JsonObject();
            }
        }

        public static IResult Json(JsonNode node, int statusCode = StatusCodes.Status200OK)
        {
            return Results.Text(node == null ? "null" : node.ToJsonString(), "application/json", statusCode: statusCode);
        }

        /// <summary>
        /// An ApiError {"code", "message"} whose code is the API's own error number, not the
        /// HTTP status (e.g. 4081 for an email already registered).
        /// </summary>
        public static IResult Error(int statusCode, int code, string message)
        {
            return Json(new JsonObject { ["code"] = code, ["message"] = message }, statusCode);
        }
    }
}
