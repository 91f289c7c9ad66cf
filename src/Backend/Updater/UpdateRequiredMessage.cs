/*
 * Carries a VersionUpdateInfo that is set once, in the constructor.
 */
namespace Sydenor.Backend.Updater
{
    public class UpdateRequiredMessage
    {
        public VersionUpdateInfo UpdateInfo { get; }

        public UpdateRequiredMessage(VersionUpdateInfo info)
        {
            UpdateInfo = info;
        }
    }
}
