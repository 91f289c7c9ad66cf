/*
 * Login states split into B2C and B2B groups, with Unknown as the zero default.
 */
namespace Sydenor.Backend.LorvaVo
{
    public enum TgLoginStatus
    {
        Unknown,
        B2CNotLogged,
        B2CAdmin,
        B2CSharing,
        B2BNotLogged,
        B2BLogged
    }
}
