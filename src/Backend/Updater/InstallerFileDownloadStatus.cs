/*
 * Installer download states: None, then in progress, then Downloaded or Failed.
 */
namespace Sydenor.Backend.Updater
{
    public enum InstallerFileDownloadStatus
    {
        None,
        DownloadInProgress,
        Downloaded,
        Failed
    }
}
