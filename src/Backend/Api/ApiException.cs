/*
 * Base exception for API failures; it adds no state and only forwards BackendException's three
 * constructor forms.
 */
using System;

namespace Sydenor.Backend.Api
{
    public class ApiException : BackendException
    {
        public ApiException()
        {
        }

        public ApiException(string message) : base(message)
        {
        }

        public ApiException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
