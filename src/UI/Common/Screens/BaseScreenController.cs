/*
 * Base screen controller that caches two things on Awake: the selected sport profile from user
 * settings, falling back to cycling when none is available, and the logging manager. Each time the
 * screen appears, it sends a display analytics event and records the crash-handler screen name as
 * logging metadata.
 */
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Logging;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI.Controller;


namespace Sydenor.UI.Common.Screens
{
    public class BaseScreenController : ScreenController
    {
        protected SportProfile selectedSportProfile;
        protected ILoggingManager loggingManager;
        
        public virtual SportProfile SelectedSportProfile {
            get => selectedSportProfile;
            // The setter does nothing, so the profile keeps the value read in Awake unless a
            // subclass overrides the property or writes the field.
            set {}
        }
        
        public string CrashHandlerScreenName { get; private set; }
        
        protected override void Awake()
        {
            base.Awake();
            selectedSportProfile = IoC.Get<IUserManager>(null)?.GetSettings().SelectedSportProfile ?? SportProfile.Cycling;
            loggingManager = IoC.Get<ILoggingManager>(null);
        }

        public override void OnAppear(bool pushed)
        {
            GetComponent<PeldaRia.UI.UIScreen>().GetAnalytics().GetElementDisplayAnalyticEvent().SendAsync();
            base.OnAppear(pushed);
            loggingManager.SetUserMetadata("screen", CrashHandlerScreenName);
        }

        /// <summary>
        /// The name is also written to the metadata right away, so the change takes effect without
        /// waiting for the next OnAppear.
        /// </summary>
        protected void SetCrashHandlerScreenName(string screenName)
        {
            CrashHandlerScreenName = screenName;
            loggingManager.SetUserMetadata("screen", screenName);
        }
    }
}
