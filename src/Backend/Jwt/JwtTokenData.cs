using System.Collections.Generic;

namespace Sydenor.Backend.Jwt
{
    /// <summary>
    /// Claims of a decoded JWT, as fastJSON.JSON.Parse gives them (texts, longs, doubles, bools,
    /// lists, dictionaries).
    /// </summary>
    public class JwtTokenData
    {
        public IDictionary<string, object> Payload { get; }

        public JwtTokenData(IDictionary<string, object> payload)
        {
            Payload = payload;
        }
    }
}
