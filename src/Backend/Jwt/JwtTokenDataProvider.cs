/*
 * Turns a JWT into JwtTokenData: the injected token provider extracts the payload text, fastJSON
 * parses it, and only a JSON object is accepted and wrapped.
 */
using System;
using System.Collections.Generic;
using fastJSON;

namespace Sydenor.Backend.Jwt
{
    /// <summary>
    /// Parses the JSON payload that the token provider reads out of a JWT.
    /// </summary>
    public class JwtTokenDataProvider : IJwtTokenDataProvider
    {
        private readonly IJwtTokenProvider jwtTokenProvider;

        public JwtTokenDataProvider(IJwtTokenProvider jwtTokenProvider)
        {
            this.jwtTokenProvider = jwtTokenProvider ?? throw new ArgumentNullException(nameof(jwtTokenProvider));
        }

        public JwtTokenData Decode(string token)
        {
            // A payload that parses to an array, string or number is rejected with
            // FormatException; errors from reading or parsing the token pass through unchanged.
            if (!(JSON.Parse(jwtTokenProvider.ReadPayload(token)) is IDictionary<string, object> payload))
            {
                throw new FormatException("JWT payload is not a JSON object.");
            }

            return new JwtTokenData(payload);
        }
    }
}
