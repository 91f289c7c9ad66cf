/*
 * Map display styles, with Satellite as the zero default.
 */
namespace Sydenor.Backend.User.Settings
{
    public enum MapType
    {
        Satellite,
        Outdoor,
        Street
    }
}
