using System.Runtime.Serialization;

namespace Sydenor.Backend.Api.OAuth2
{
    /// <summary>
    /// Error body of an OAuth2 endpoint (RFC 6749): {"error": ..., "error_description": ...}.
    /// </summary>
    public class OAuth2Error
    {
        [DataMember(Name = "error")]
        public string Code { get; set; }

        [DataMember(Name = "error_description")]
        public string Description { get; set; }

        public override string ToString()
        {
            return $"{Code}: {Description}";
        }
    }
}
