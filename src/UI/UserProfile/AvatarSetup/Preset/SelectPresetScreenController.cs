/*
 * Keeps the jersey preset and jersey color picked on the preset screen, and saves them into the
 * user record on close. Start copies the stored values. InitPresets then loads the jersey list,
 * filters it by career level, lock state and gender, hands it to the screen and marks the stored
 * preset. SetPreset and SetUserColor, called from the screen, change only the pending fields and
 * the preview. OnClose runs SaveChanges, which writes only the fields that differ from the stored
 * user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.AR;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.Career;
using Sydenor.Backend.Common;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.UserProfile.AvatarSetup.Common;
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.UI.UserProfile.AvatarSetup.Preset {

    public class SelectPresetScreenController : BaseScreenController {

        private readonly UserProfileScreenAnalytics analytics = new UserProfileScreenAnalytics();
        /// <summary>
        /// Unfiltered list from the last load. SetPreset looks up the chosen jersey's name here.
        /// </summary>
        private readonly List<ARJerseyData> allPresets = new List<ARJerseyData>();

        private SelectPresetScreenBase screen;

        private ARManager arManager;
        private IUserManager userManager;
        private CareerManager careerManager;

        /// <summary>
        /// -1 means no preset is chosen. SaveChanges never writes -1.
        /// </summary>
        private int selectedPresetId = -1;
        private Color selectedUserColor;
        private string selectedUserColorHex;

        private UserData User {
            get { return userManager.GetUser(); }
        }

        protected override void Awake () {
            base.Awake ();
            screen = GetComponent<SelectPresetScreenBase> ();
            arManager = IoC.Get<ARManager> ();
            userManager = IoC.Get<IUserManager> ();
            careerManager = IoC.Get<CareerManager> ();
        }

        protected override void Start () {
            base.Start ();
            selectedPresetId = User.JerseyId;
            selectedUserColor = User.JerseyColor.FromHex ();
            selectedUserColorHex = User.JerseyColor;
            InitPresets ();
            InitUserColor ();
        }

        public override void OnClose () {
            base.OnClose ();
            SaveChanges ();
        }

        public void SetUserColor (Color color) {
            // An unchanged color returns early. A changed color updates only the pending values
            // and the preview, with no analytics edit counted.
            if (color == selectedUserColor) {
                return;
            }
            selectedUserColor = color;
            selectedUserColorHex = color.ToHexRGB ();
            screen.SetUserColor (color);
        }

        public void SetPreset (int presetId) {
            if (presetId == selectedPresetId) {
                return;
            }
            selectedPresetId = presetId;
            screen.SetPreset (presetId);
            analytics.JerseyEdits ();
            // SingleOrDefault gives null when no loaded jersey has this Id, and the ?. then passes
            // a null name on.
            ARJerseyData jersey = allPresets.SingleOrDefault (p => p.Id == presetId);
            analytics.Jersey (jersey?.Name);
        }

        public void RetryInitPresets () {
            // Reruns the whole load, which clears the previous list first.
            InitPresets ();
        }

        /// <summary>
        /// This is async void, so no caller awaits it and the method can resume after the screen is
        /// gone. That is why IsDestroyed is checked.
        /// </summary>
        private async void InitPresets () {
            allPresets.Clear ();
            int currentMainLevel;
            // Jerseys are fetched only for the cycling profile. For any other profile, allPresets
            // stays empty and the screen gets an empty list.
            if (userManager.GetSettings ().SelectedSportProfile == SportProfile.Cycling) {
                var jerseys = arManager.GetCachedJerseyList ();
                if (jerseys == null) {
                    // The cache is tried first. Only a miss shows the spinner, and its cancel
                    // action closes the screen.
                    screen.ShowLoadingIndicator (null, screen.Close);
                    jerseys = await arManager.GetJerseyList ();
                    // The screen may have been destroyed during the await, so nothing on it is
                    // touched then.
                    if (IsDestroyed) {
                        return;
                    }
                    screen.HideLoadingIndicator ();
                }
                if (jerseys != null) {
                    allPresets.AddRange (jerseys);
                } else {
                    // If neither the cache nor the fetch gave a list, the screen gets null data
                    // and no selection is marked.
                    screen.SetData (null);
                    return;
                }
            }

            // The out parameter sets currentMainLevel before the filter reads it.
            careerManager.GetCurrentMainLevel (out currentMainLevel);
            List<ARJerseyData> data = allPresets
                .Where (j => IsPresetAvailable (j, currentMainLevel, User.Gender))
                .ToList ();

                // This is -1 when the stored jersey is absent or filtered out.
                int selectedIndex = data.FindIndex (p => p.Id == selectedPresetId);
            screen.SetData (data);
            screen.SetSelectedItem (selectedIndex);
            screen.ScrollToSelectedItem ();
            // The preview shows the stored preset even when the list does not contain it.
            screen.SetPreset (selectedPresetId);
        }

        private void InitUserColor () {
            screen.SetColorSelectorValue (selectedUserColor);
            screen.SetUserColor (selectedUserColor);
        }

        private static bool IsPresetAvailable (ARJerseyData preset, int careerMainLevel, UserGender gender) {
            // A career jersey for level 3 passes only when the current main level is 3 and
            // IsNewCareerJersey holds. Every jersey must also be unlocked and fit the user's
            // gender.
            return (!preset.Career
                    || (preset.CareerLevel == careerMainLevel && preset.IsNewCareerJersey()))
                && !preset.Locked
                && preset.IsAvailableForGender (gender);
        }

        private void SaveChanges () {
            ((IDataEditable<UserData>) userManager).SaveIf (u => {
                // A pending id of -1 is never saved. Any other value that differs from the stored
                // JerseyId counts as a change.
                bool presetChanged = selectedPresetId != -1
                    && selectedPresetId != User.JerseyId;
                // A null pending hex is skipped. Otherwise the hex is compared with the stored
                // color as a string, and analytics are sent only when something is written.
                bool userColorChanged = selectedUserColorHex != null
                    && !string.Equals (selectedUserColorHex, User.JerseyColor);
                if (!presetChanged && !userColorChanged) {
                    return false;
                }
                if (presetChanged) {
                    u.JerseyId = selectedPresetId;
                }
                if (userColorChanged) {
                    u.JerseyColor = selectedUserColorHex;
                }
                analytics.Send ();
                return true;
            });
        }
    }
}
