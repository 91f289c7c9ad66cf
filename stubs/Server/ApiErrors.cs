// Part of the servers' stand-in: the error bodies of the REST API and the gateway.
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;

namespace Sydenor.Server
{
    /// <summary>
    /// Errors as the client's operations parse them: an ApiError object {"code", "message"} with
    /// the HTTP status as code.
    /// </summary>
    public static class ApiErrors
    {
        public static IResult Error(int status, string message)
        {
            var body = new Dictionary<string, object>
            {
                ["code"] = status,
                ["message"] = message
            };
            return Results.Json(body, statusCode: status);
        }

        public static IResult NotFound(string message)
        {
            return Error(StatusCodes.Status404NotFound, message);
        }
    }
}
