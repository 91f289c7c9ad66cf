/*
 * Tries to apply the last selected route filter, reporting success as a bool.
 */
namespace Sydenor.Backend.User
{
    public interface ILastSelectedRouteFilter
    {
        bool TryApplyLastSelectedFilter();
    }
}
