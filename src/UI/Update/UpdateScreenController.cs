/*
 * Polls AppVersionManager every frame, mirrors its installer download state onto UpdateScreen, and
 * runs the screen's action button. The status is passed every frame, while progress values are
 * sent at most five times a second.
 */
using System;
using PeldaRia.Utils.Clocks;
using Sydenor.UI.Common.Screens;
using Caliburn.Micro;
using Sydenor.Backend.User;
using Sydenor.Backend.Updater;

//vim: tabstop=4 noexpandtab

namespace Sydenor.UI.Update
{
	public class UpdateScreenController : BaseScreenController
	{
        private AppVersionManager updater;
        private UpdateScreen screen;
        private TimeSpan updateProgressTimestamp;

        protected override void Awake()
        {
            base.Awake();
            
            updater = IoC.Get<AppVersionManager>();
            
            SetCrashHandlerScreenName("update");
            
            screen = GetScreen<UpdateScreen>();
        }

        protected override void Start()
        {
            base.Start();

            // The changelog is set once, from the update info's description lines.
            screen.SetChangelog(updater.UpdateInfo.Description);
        }

		private void Update()
		{
            screen.ShowStatus(updater.InstallerDownloadStatus);
            
            if (updater.InstallerDownloadStatus == InstallerFileDownloadStatus.DownloadInProgress &&
                updater.InstallerFullFileSize > 0)
            {
                // Progress refreshes at most every 0.2 seconds, and only once the full file size
                // is known, which also keeps UpdateProgress from dividing by zero.
                if (Clock.SecondsSince(updateProgressTimestamp) > 0.200)
                {
                    screen.UpdateProgress(updater.InstallerDownloadedSize, updater.InstallerFullFileSize);

                    updateProgressTimestamp = Clock.Now;
                }
            }

		}

        public void UpdateAction()
        {
            // With no update info there is nothing to act on. CDN installations are run by the
            // updater itself; any other kind opens the update URL.
            if (updater.UpdateInfo == null)
            {
                return;
            }
            
            if (updater.UpdateInfo.CdnInstallation)
            {
                updater.UpdateApp();
            }
            else
            {
                UIUtils.OpenUrl(updater.UpdateInfo.Url);
            }
        }
    }
}
