/*
 * Backend exception type whose three constructors pass the message and inner exception through to
 * Exception.
 */
using System;

namespace Sydenor.Backend
{
    public class BackendException : Exception
    {
        public BackendException()
        {
        }

        public BackendException(string message) : base(message)
        {
        }

        public BackendException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
