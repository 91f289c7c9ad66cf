/*
 * Lets an object clear its cached data on request.
 */
namespace Sydenor.Backend.Utils
{
    public interface ICachedData
    {
        void ClearCachedData();
    }
}
