using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.UserProfile.Career
{
    /// <summary>
    /// Desktop layout and navigation, but without the More Info node.
    /// </summary>
    public class CareerDetailScreenAppleTv : CareerDetailScreenDesktop
    {
        /// <summary>
        /// We cannot open url in safari on iPad with AppleTV application.
        /// </summary>
        protected override Node GetMoreInfoNode() => null;
    }
}
