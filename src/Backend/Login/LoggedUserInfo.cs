/*
 * Pairs a user's data with their settings and treats onboarding and the dashboard tutorial as done
 * when either source says so.
 */
using System;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Login
{
    public class LoggedUserInfo
    {
        public UserData Data { get; }
        public UserSettingsData Settings { get; }

        public LoggedUserInfo(UserData data, UserSettingsData settings)
        {
            // A null for either argument throws ArgumentNullException, so the flags below never
            // dereference null.
            Data = data ?? throw new ArgumentNullException(nameof(data));
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public bool OnBoardingDone => Data.SegmentationDone || Settings.SegmentationDone;
        public bool DashboardTutorialCompleted => Data.DashboardTutorialCompleted || Settings.DashboardTutorialCompleted;
    }
}
