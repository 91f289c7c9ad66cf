using System;
using System.Text;

namespace Sydenor.Backend.Jwt
{
    /// <summary>
    /// Decodes the base64url parts of a compact JWT. The signature is not checked: the client only
    /// reads its own tokens, the server checks them.
    /// </summary>
    public class JwtTokenProvider : IJwtTokenProvider
    {
        public string ReadPayload(string token)
        {
            var parts = token?.Split('.');
            if (parts == null || parts.Length != 3)
            {
                throw new FormatException("Not a JWT: three dot-separated parts expected.");
            }

            return Encoding.UTF8.GetString(DecodeBase64Url(parts[1]));
        }

        private static byte[] DecodeBase64Url(string text)
        {
            var base64 = text.Replace('-', '+').Replace('_', '/');
            switch (base64.Length % 4)
            {
                case 2:
                    base64 += "==";
                    break;
                case 3:
                    base64 += "=";
                    break;
            }

            return Convert.FromBase64String(base64);
        }
    }
}
