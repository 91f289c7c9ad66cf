// Part of the servers' stand-in: the GraphQL endpoint of the web site, at /com/graphql.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Sydenor.Server
{
    /// <summary>
    /// Not a GraphQL engine: it recognises the queries the client sends and answers their shape
    /// from the data. The event image query (Common/Misc/MiscApiManager.cs through
    /// EventImageUrlGraphQLOperation) is one root field, race or groupRide (event for either
    /// type), with an id argument given literally or as a variable, and a flat selection, e.g.
    /// <c>query($id: Int!) { race(id: $id) { id imageUrl } }</c> with variables {"id": 101},
    /// answered {"data": {"race": {"id": 101, "imageUrl": "http://127.0.0.1:PORT/cdn/events/101.jpg"}}}.
    /// In the selection, id, name and type give the event's, and a field whose name holds "image"
    /// or "url" gives the image's absolute URL.
    /// </summary>
    public static class GraphQLEndpoints
    {
        private static readonly Regex RootField = new Regex(
            @"^[^{]*\{\s*(?<field>\w+)\s*(?:\((?<args>[^)]*)\))?\s*\{(?<selection>[^{}]*)\}",
            RegexOptions.Singleline);

        private static readonly Regex IdArgument = new Regex(@"\bid\s*:\s*(?:""?(?<value>\d+)""?|\$(?<variable>\w+))");

        private static readonly Dictionary<string, string> EventTypeOfField = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["race"] = "Race",
            ["groupRide"] = "GroupRide",
            ["event"] = null
        };

        public static void Map(IEndpointRouteBuilder endpoints, DataStore data)
        {
            endpoints.MapPost("/com/graphql", async (HttpContext context) =>
            {
                JsonObject request = await ReadRequestAsync(context.Request);
                string query = (string)request?["query"];
                Match match = query == null ? Match.Empty : RootField.Match(query);
                if (!match.Success || !EventTypeOfField.TryGetValue(match.Groups["field"].Value, out string eventType))
                {
                    return Errors(null, "Query not known to the stand-in: " + query);
                }

                string field = match.Groups["field"].Value;
                int? id = ReadId(match.Groups["args"].Value, request["variables"] as JsonObject);
                JsonObject found = id.HasValue ? data.FindEvent(id.Value) : null;
                string origin = context.Request.Scheme + "://" + context.Request.Host;
                JsonObject answer;
                lock (data.Sync)
                {
                    if (found == null || (eventType != null && (string)found["type"] != eventType))
                    {
                        return Errors(field, "Event not found: " + id);
                    }
                    answer = Select(found, match.Groups["selection"].Value, origin);
                }
                return Data(field, answer);
            });
        }

        private static async Task<JsonObject> ReadRequestAsync(HttpRequest request)
        {
            try
            {
                return (await JsonNode.ParseAsync(request.Body)) as JsonObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static int? ReadId(string arguments, JsonObject variables)
        {
            Match match = IdArgument.Match(arguments);
            string text = null;
            if (match.Success && match.Groups["value"].Success)
            {
                text = match.Groups["value"].Value;
            }
            else if (match.Success)
            {
                text = variables?[match.Groups["variable"].Value]?.ToString();
            }
            else if (variables != null)
            {
                text = (variables["id"] ?? variables["eventId"])?.ToString();
            }
            return int.TryParse(text, out int id) ? id : (int?)null;
        }

        private static JsonObject Select(JsonObject eventData, string selection, string origin)
        {
            var answer = new JsonObject();
            foreach (string name in selection.Split(new[] { ' ', '\t', '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string lower = name.ToLowerInvariant();
                if (lower == "id" || lower == "name" || lower == "type")
                {
                    answer[name] = eventData[lower]?.DeepClone();
                }
                else if (lower.Contains("image") || lower.Contains("url"))
                {
                    answer[name] = AbsoluteImageUrl((string)eventData["imageUrl"], origin);
                }
                else
                {
                    // A field this stub does not know gets null here. A GraphQL server that
                    // follows the specification rejects a query that selects a field its schema
                    // does not define, with a validation error and no data.
                    answer[name] = null;
                }
            }
            return answer;
        }

        private static string AbsoluteImageUrl(string imageUrl, string origin)
        {
            if (imageUrl == null || Uri.IsWellFormedUriString(imageUrl, UriKind.Absolute))
            {
                return imageUrl;
            }
            return origin + "/cdn/" + imageUrl.TrimStart('/');
        }

        private static IResult Data(string field, JsonObject value)
        {
            var body = new JsonObject
            {
                ["data"] = new JsonObject { [field] = value }
            };
            return Results.Text(body.ToJsonString(), "application/json");
        }

        private static IResult Errors(string field, string message)
        {
            var body = new JsonObject
            {
                ["errors"] = new JsonArray(new JsonObject { ["message"] = message })
            };
            if (field != null)
            {
                body["data"] = new JsonObject { [field] = null };
            }
            return Results.Text(body.ToJsonString(), "application/json");
        }
    }
}
