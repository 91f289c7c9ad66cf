/*
 * Backs the About screen: Awake resolves the version manager, URL provider and misc API manager
 * from IoC, and reads the version-with-build string, all before Start uses them. Start then fills
 * the customer-care contact into the screen component on the same GameObject, using the cached
 * value or an async fetch. The update flags all derive from the version manager and are false when
 * it is missing or reports no update support. The remaining methods open fixed links, the update
 * flow or the account deactivation page.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Common.Misc;
using Sydenor.Backend.Common.Misc.CustomerCare;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Updater;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Update;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Menu
{
    public class AboutScreenController : BaseScreenController
    {
        private AppVersionManager updater;
        private SydenorComUrlProvider urlProvider;
        private MiscApiManager miscApiManager;

        /// <summary>
        /// The null-conditional makes a missing version manager read as "not supported", so the
        /// other flags never dereference a null updater.
        /// </summary>
        public bool UpdateSupported => updater?.UpdateSupported ?? false;
        /// <summary>
        /// The &amp;&amp; short-circuits, so updater is read only after UpdateSupported has proved
        /// it non-null.
        /// </summary>
        public bool UpdateCheckInProgress => UpdateSupported && updater.CheckInProgress;
        public bool UpdateDownloaded => UpdateSupported && updater.IsUpdateInfoDownloaded;
        public bool IsApplicationUpToDate => UpdateSupported && !updater.IsNewVersionAvailable;
        public string Version { get; private set; }
        /// <summary>
        /// This is rebuilt on each access, and OpenDeactivateAccountUrl uses it as the fallback.
        /// </summary>
        public Uri DeactivateAccountPublicUrl => urlProvider.GetPublicUrl(SydenorComPublicUrl.DeactivateAccount);

        private AboutScreenBase screen;

        /// <summary>
        /// Opens the SYDENOR Web webpage.
        /// </summary>
        public static void OpenSydenorWeb()
        {
            UIUtils.OpenUrl("https://short-links.example/home");
        }

        protected override void Awake()
        {
            base.Awake();
            // WaitForCustomerCareDataAndFill writes into this component, so it must be found
            // before Start runs.
            screen = GetComponent<AboutScreenBase>();

            SetCrashHandlerScreenName("about");
            updater = IoC.Get<AppVersionManager>();
            Version = IoC.Get<PlatformMethods>().GetApplicationVersionWithBuild();
            urlProvider = IoC.Get<SydenorComUrlProvider>();
            miscApiManager = IoC.Get<MiscApiManager>();
        }

        protected override void Start()
        {
            base.Start();
            WaitForCustomerCareDataAndFill();
        }

        private async void WaitForCustomerCareDataAndFill()
        {
            // The cached contact is tried first, so the async request is made only when nothing is
            // cached.
            CustomerCareContactData contact = miscApiManager.GetCustomerCareContact(out bool isUpToDate);
            if (contact == null)
            {
                contact = await miscApiManager.GetCustomerCareContactAsync();
            }
            // Whatever the async call returned is passed to the screen without a further null
            // check.
            screen.FillCustomerCareData(contact);
        }

        /// <summary>
        /// Forces the updater to check if there is new version.
        /// </summary>
        public void ForceCheckForUpdate()
        {
            updater?.ForceCheckForUpdate();
        }

        /// <summary>
        /// If the app was installed from CDN, pushes SYDENOR installer screen. Otherwise opens the web update page.
        /// </summary>
        public void OpenUpdateScreenOrStore()
        {
            // There is nothing to open until update info has been downloaded, so the click does
            // nothing.
            if (!UpdateSupported || updater.UpdateInfo == null)
            {
                return;
            }

            // A CDN install updates in-app through the pushed screen, and any other install opens
            // the URL from the update info.
            if (updater.UpdateInfo.CdnInstallation)
            {
                ScreensController.Push(UIRect.Create<UpdateScreen>());
            }
            else
            {
                UIUtils.OpenUrl(updater.UpdateInfo.Url);
            }
        }

        /// <summary>
        /// Opens the URL to 3rd party libraries.
        /// </summary>
        public static void OpenThirdPartyLibraries()
        {
            UIUtils.OpenUrl("https://short-links.example/kb-third-party");
        }

        /// <summary>
        /// This is async void, so no caller awaits it; any exception from fetching the
        /// authenticated URL lands in the catch, which opens the public URL instead.
        /// </summary>
        public async void OpenDeactivateAccountUrl()
        {
            try
            {
                UIUtils.OpenUrl(await urlProvider.GetAuthenticatedUrl(SydenorComAuthenticatedUrl.DeactivateAccount));
            }
            catch
            {
                UIUtils.OpenUrl(DeactivateAccountPublicUrl);
            }
        }
    }
}
