namespace Sydenor.UI.UserProfile.AvatarSetup
{
    /// <summary>
    /// Uses AvatarSetupMainScreenBase unchanged for mobile.
    /// </summary>
    public class AvatarSetupMainScreenMobile : AvatarSetupMainScreenBase
    {
    }
}
