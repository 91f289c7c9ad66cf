/*
 * Feeds TopBarView with the user's avatar and career badge and opens the profile screen from the
 * avatar button. Start applies both once and forces a layout; career info or level refresh
 * messages recompute the badge and level through UpdateCareer.
 */
using Caliburn.Micro;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.User;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public class TopBarViewController : ViewController, IHandle<CareerInfoRefreshedMessage>, IHandle<CareerLevelsRefreshedMessage>
    {
        #region Fields

        private TopBarView view;
        private IUserManager userManager;
        private CareerManager careerManager;

        #endregion

        #region Properties

        /// <summary>
        /// The scene's ScreensController, found in Awake; TopBarView also reads the top screen
        /// through it.
        /// </summary>
        public ScreensController ScreensController { get; private set; }

        #endregion

        #region Lifecycle

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<TopBarView>();
            ScreensController = FindObjectOfType<ScreensController>();

            userManager = IoC.Get<IUserManager>();
            careerManager = IoC.Get<CareerManager>();
        }

        protected override void Start()
        {
            base.Start();

            var user = userManager.GetUser();

            view.SetUser(user.AvatarUrl);
            UpdateCareer();

            view.NeedsLayoutChildren = true;
            view.LayoutChildrenIfNeeded();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Shows users profile screen if not already shown.
        /// </summary>
        public void ShowUserProfileScreen()
        {
            // Returns when any profile screen is already in the stack, so it is not opened twice.
            if (ScreensController.Screens.Find(s => s is Sydenor.UI.UserProfile.ProfileScreenBase) != null)
            {
                return;
            }

            var screen = UIScreen.CreateScreen<Sydenor.UI.UserProfile.ProfileScreenBase, Sydenor.UI.UserProfile.ProfileScreenDesktop,
                Sydenor.UI.UserProfile.ProfileScreenBase, Sydenor.UI.UserProfile.ProfileScreenDesktop>();

            // The stack is cut to its first screen before the push, so the profile sits directly
            // above it.
            ScreensController.PopToFirst();
            ScreensController.Push(screen);
        }

        #endregion

        #region Private Methods

        private void UpdateCareer()
        {
            var level = careerManager.GetCurrentMainLevel();
            var currentLevel = GetCurrentCareerLevel();

            // A null level or badge gives a null URL, which hides the badge in SetCareer.
            view.SetCareer(level?.BadgeData?.Url, currentLevel);
        }

        private int GetCurrentCareerLevel()
        {
            careerManager.GetCurrentLevel(out var index);
            // Converts the zero-based index to the shown level, e.g. 0 becomes 1; -1 passes
            // through and hides the badge.
            return index != -1 ? index + 1 : -1;
        }

        #endregion

        #region Resolvers

        void IHandle<CareerInfoRefreshedMessage>.Handle(CareerInfoRefreshedMessage message)
        {
            UpdateCareer();
        }

        void IHandle<CareerLevelsRefreshedMessage>.Handle(CareerLevelsRefreshedMessage message)
        {
            UpdateCareer();
        }

        public void UpdateCareerTest()
        {
            // Runs the same refresh as the two messages.
            UpdateCareer();
        }

        #endregion
    }
}
