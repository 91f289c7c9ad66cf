/*
 * Gender choice for test riders, with Random as a third option.
 */
namespace Sydenor.Backend.Route.TestRider
{
    public enum TestRiderGender
    {
        Male,
        Female,
        Random
    }
}
