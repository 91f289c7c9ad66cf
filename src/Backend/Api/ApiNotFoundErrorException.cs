/*
 * ApiErrorException subtype for not-found errors, carrying the same ApiError.
 */
namespace Sydenor.Backend.Api
{
    public class ApiNotFoundErrorException : ApiErrorException
    {
        public ApiNotFoundErrorException(ApiError error): base(error)
        {
        }
    }
}
