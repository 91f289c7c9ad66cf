/*
 * Names three platform kinds for the UI: Desktop, Mobile and TvOS.
 */
namespace PeldaRia.UI
{
    public enum PlatformType
    {
        Desktop,
        Mobile,
        TvOS
    }
}
