/*
 * Two genders; Male is zero, so it is the default value.
 */
namespace Sydenor.Backend.User
{
    public enum UserGender
    {
        Male,
        Female
    }
}
