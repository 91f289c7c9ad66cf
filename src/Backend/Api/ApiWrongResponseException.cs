using System;

namespace Sydenor.Backend.Api
{
    /// <summary>
    /// The server answered, but with an error status or a body that cannot be read.
    /// </summary>
    public class ApiWrongResponseException : ApiException
    {
        public ApiWrongResponseException(string message) : base(message)
        {
        }

        public ApiWrongResponseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
