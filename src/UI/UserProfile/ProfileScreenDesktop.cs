/*
 * Keeps keyboard or controller focus on the desktop profile screen in step with what the screen
 * currently shows. Initialize attaches a UINavigation component. Each override below that changes
 * the visible views calls UpdateNavigation, which clears the node graph and rebuilds it for the
 * view with top priority: the loading indicator first, then the career error view, then the full
 * profile body. The top bar adds its own nodes through a callback and can also ask for a rebuild.
 * When focus lands on the career details button, the content scroll view jumps to the top.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.UserProfile
{
    public class ProfileScreenDesktop : ProfileScreenBase
    {
        private UINavigation navigation;
        /// <summary>
        /// Career details node from the most recent full-body build. It stays null until the body
        /// branch of UpdateNavigation has run once, and it keeps its last value while the loading
        /// or error branch is active.
        /// </summary>
        private Node careerDetail;
        
        /// <summary>
        /// Base setup runs first. The focus callback and the top bar's rebuild hook both lead back
        /// into this class, so any change on the top bar's side rebuilds the whole graph here.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            
            navigation = AddComponent<UINavigation>();
            navigation.FocusChanged = NavigationFocusChanged;
            
            topBar.UpdateNavigationAction = UpdateNavigation;
        }
        
        
        /* AUTO SCROLL */

        private void NavigationFocusChanged()
        {
            // There is nothing to compare against until a full-body graph has been built.
            if (careerDetail == null)
            {
                return;
            }

            // Only the career details node triggers a scroll; moving focus to any other node
            // leaves the scroll position as it is.
            if (navigation.Selected == careerDetail)
            {
                ContentScrollView.ScrollToTop(false);
            }
        }

        protected override void Start()
        {
            base.Start();
            
            UpdateNavigation();
        }

        /// <summary>
        /// Each of these overrides lets the base class change the visible views first and rebuilds
        /// only afterwards. The order matters because UpdateNavigation picks its branch by checking
        /// which views exist at that moment.
        /// </summary>
        public override void ShowLoadingIndicator(string message = null, System.Action cancelAction = null)
        {
            base.ShowLoadingIndicator(message, cancelAction);
            
            UpdateNavigation();
        }

        public override void SetAchievements(System.Collections.Generic.List<ProfileScreenController.AchievementBadgeData> completedChallenges)
        {
            base.SetAchievements(completedChallenges);
            
            UpdateNavigation();
        }

        public override void HideLoadingIndicator()
        {
            base.HideLoadingIndicator();
            
            UpdateNavigation();
        }

        protected override void ShowCareerErrorView()
        {
            base.ShowCareerErrorView();
            
            UpdateNavigation();
        }

        protected override void HideCareerErrorView()
        {
            base.HideCareerErrorView();
            
            UpdateNavigation();
        }
        
        private void UpdateNavigation()
        {
            // The graph is rebuilt from scratch on every call. Clearing and deselecting first
            // stops nodes from an earlier state, such as the cancel button of a loading indicator
            // that has gone, from staying reachable.
            navigation.Clear();
            navigation.Deselect();

            // The branches are exclusive and are checked in priority order: while loading, only
            // the cancel button can be reached; otherwise an error view offers back and retry;
            // only when there is neither does the profile body get nodes.
            if (loadingIndicatorView != null)
            {
                var cancel = navigation.Add(loadingIndicatorView.GetCancelButton().ButtonComponent);
                navigation.Default = cancel;
            }
            else if (CareerErrorView != null)
            {
                var back = navigation.Add(BackButton.ButtonComponent);
                var retry = navigation.Add(CareerErrorView.GetButton().ButtonComponent);
                
                // Back and retry point at each other both vertically and horizontally, so every
                // direction switches between the two.
                back.Down(retry).Right(retry);
                retry.Up(back).Left(back);
                
                navigation.Default = retry;
            }
            else
            {
                // The top bar adds its own nodes and returns them. When it reports topBarAdded as
                // true, this method returns at once, so no body nodes are added and the
                // UpdateTopology call at the end is not reached on this path.
                var (profileItem, logoutButton, loginButton, upgradeButton, topBarAdded) = topBar.UpdateNavigation(navigation);
                if (topBarAdded)
                {
                    return;
                }

                var back = navigation.Add(BackButton.ButtonComponent);
                var appearance = navigation.Add(AvatarView.AppearanceSettingsButton.ButtonComponent);
                careerDetail = navigation.Add(CareerView.DetailsButton.ButtonComponent);
                // The show-all achievements button gets a node only while it is visible. When it
                // is null, the links below fall back through ?? to career details or FTP, so the
                // vertical path steps over it.
                Node showAcheivements = AchievementsView.ShowAllButton.Hidden ? null : navigation.Add(AchievementsView.ShowAllButton.ButtonComponent);
                var username = navigation.Add(SettingsView.UsernameItem.ButtonComponent);
                var dateOfBirth = navigation.Add(SettingsView.DateOfBirthItem.ButtonComponent);
                var gender = navigation.Add(SettingsView.GenderItem.ButtonComponent);
                var weight = navigation.Add(SettingsView.WeightItem.ButtonComponent);
                var height = navigation.Add(SettingsView.HeightItem.ButtonComponent);
                var ftp = navigation.Add(SettingsView.FtpItem.ButtonComponent);
                var weightField = navigation.Add(SettingsView.WeightItem.EditField.InputFieldComponent);
                var weightSave = navigation.Add(SettingsView.WeightItem.SaveButton.ButtonComponent);
                var ftpField = navigation.Add(SettingsView.FtpItem.EditField.InputFieldComponent);
                var ftpSave = navigation.Add(SettingsView.FtpItem.SaveButton.ButtonComponent);

                // The profile item is linked only when the top bar supplied one; it is the route
                // from the top bar down to the back button.
                if (profileItem)
                {
                    profileItem.Down(back);
                    back.Up(profileItem);
                }
                
                // The weight row's inline field and save button take the same up and down
                // neighbours as the weight row itself (FTP above, gender below), and left and
                // right move between field and save. The FTP edit pair below follows the same
                // pattern.
                weightField.Down(gender).Up(ftp).Right(weightSave);
                weightSave.Down(gender).Up(ftp).Left(weightField);

                ftpField.Down(weight).Up(showAcheivements ?? careerDetail).Right(ftpSave);
                ftpSave.Down(weight).Up(showAcheivements ?? careerDetail).Left(ftpField);

                // Back and appearance form the left column and lead right into career details. The
                // settings rows then run down in the same order SettingsView stacks them (FTP,
                // weight, gender, date of birth, height, username), and left from each row goes to
                // appearance.
                back.Down(appearance).Right(careerDetail);
                appearance.Up(back).Right(careerDetail);
                careerDetail.Left(back).Down(showAcheivements ?? ftp);
                showAcheivements?.Up(careerDetail)?.Left(appearance)?.Down(ftp);
                ftp.Left(appearance).Down(weight).Up(showAcheivements ?? careerDetail);
                weight.Left(appearance).Down(gender).Up(ftp);
                gender.Left(appearance).Down(dateOfBirth).Up(weight);
                dateOfBirth.Left(appearance).Up(gender).Down(height);
                height.Left(appearance).Down(username).Up(dateOfBirth);
                username.Left(appearance).Up(height);

                navigation.Default = back;
            }
            
            // Applies the links made above. It runs for the loading and error branches, and for
            // the body branch when the top bar did not report topBarAdded.
            navigation.UpdateTopology();            
        }
    }
}
