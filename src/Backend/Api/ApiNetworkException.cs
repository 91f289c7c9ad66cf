/*
 * Marks network-caused API failures, kept as a subtype so callers can catch them apart from
 * ApiException.
 */
using System;

namespace Sydenor.Backend.Api
{
    public class ApiNetworkException : ApiException
    {
        public ApiNetworkException(string message) : base(message)
        {
        }

        public ApiNetworkException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
