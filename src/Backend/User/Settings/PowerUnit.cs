/*
 * Power units: watts per kilogram or FTP-based, with WattPerKg as zero.
 */
namespace Sydenor.Backend.User.Settings
{
    public enum PowerUnit
    {
        WattPerKg,
        Ftp
    }
}
