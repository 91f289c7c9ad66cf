/*
 * Holds an API error code and message and formats both for logging.
 */
namespace Sydenor.Backend.Api
{
    public class ApiError
    {
        public int Code ;
        public string Message;

        public override string ToString()
        {
            return $"code: {Code}, message: {Message}";
        }
    }
}
