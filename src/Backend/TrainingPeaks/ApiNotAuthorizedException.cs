/*
 * An ApiException subclass that only hands its message to the base constructor.
 */
using Sydenor.Backend.Api;

namespace Sydenor.Backend.TrainingPeaks
{
    public class ApiNotAuthorizedException : ApiException
    {
        public ApiNotAuthorizedException(string message) : base(message)
        {
        }
    }
}
