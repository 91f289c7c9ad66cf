/*
 * Wraps an ApiError; the exception message reads "code: message", or is null when no error is
 * given.
 */
namespace Sydenor.Backend.Api
{
    public class ApiErrorException : ApiException
    {
        public ApiError Error { get; }
        public ApiErrorException(ApiError error) :base(error is null ? null : $"{error.Code}: {error.Message}")
        {
            Error = error;
        }
    }
}
