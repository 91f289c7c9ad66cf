/*
 * Feeds the user's appearance into the AvatarView on the same object and keeps it current. Awake
 * finds the view, resolves the user and device-set managers, and fixes SportProfile from the
 * user's settings; the view uses that profile to choose its model. Start builds the model once.
 * After that, a bike device-set change, a user data change or a refresh message calls UpdateModel,
 * which reapplies colors, jersey, gender and, for cycling, the bike.
 */
using Caliburn.Micro;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Utils;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career
{
    public class AvatarViewController : ViewController,
        IHandle<UserDataChangedMessage>,
        IHandle<UserRefreshedMessage>
    {
        public SportProfile SportProfile { get; private set; }

        private AvatarView view;
        
        private IUserManager userManager;

        private DeviceSetManager deviceSetManager;

        /// <summary>
        /// Bike type of the current bike device set, or Road when there is none. It is evaluated on
        /// each read, so it follows device changes.
        /// </summary>
        private BikeType BikeType => deviceSetManager.BikeDeviceSet?.BikeType ?? BikeType.Road;

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<AvatarView>();
            userManager = IoC.Get<IUserManager>();
            deviceSetManager = IoC.Get<DeviceSetManager>();
            // Read only once here, so a later change of the selected profile does not reach this
            // controller.
            SportProfile = userManager.GetSettings().SelectedSportProfile;
        }

        protected override void Start()
        {
            base.Start();
            
            InitModel();

            // Subscribes only if a bike device set exists at Start.
            var bikeDeviceSet = deviceSetManager.BikeDeviceSet;
            if (bikeDeviceSet != null)
            {
                bikeDeviceSet.DeviceSetChanged += BikeDeviceSet_DeviceSetChanged;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            var bikeDeviceSet = deviceSetManager.BikeDeviceSet;
            if (bikeDeviceSet != null)
            {
                bikeDeviceSet.DeviceSetChanged -= BikeDeviceSet_DeviceSetChanged;
            }
        }

        private void InitModel()
        {
            var userData = userManager.GetUser();
            // Skin and jersey colors are stored as hex strings and converted before they reach the
            // view.
            var skinColor = ColorUtils.FromHex(userData.SkinColor);
            var jerseyColor = ColorUtils.FromHex(userData.JerseyColor);

            // Cycling passes the current bike type and running leaves it out. For any other
            // profile, the model is not initialized here.
            if (SportProfile == SportProfile.Cycling)
            {
                view.InitModel(userData.Gender, skinColor, jerseyColor, userData.JerseyId, BikeType);
                return;
            }

            if (SportProfile == SportProfile.Running)
            {
                view.InitModel(userData.Gender, skinColor, jerseyColor, userData.JerseyId);
            }
        }

        /// <summary>
        /// Applies each attribute through the view's individual setters instead of calling
        /// InitModel again.
        /// </summary>
        private void UpdateModel()
        {
            var userData = userManager.GetUser();
            var skinColor = ColorUtils.FromHex(userData.SkinColor);
            var jerseyColor = ColorUtils.FromHex(userData.JerseyColor);
            
            view.SetModelJerseyColor(jerseyColor);
            view.SetModelSkinColor(skinColor);
            view.SetModelJersey(userData.JerseyId);
            view.SetModelGender(userData.Gender);

            if (SportProfile == SportProfile.Cycling)
            {
                view.SetModelBike(BikeType);
            }
        }

        private void BikeDeviceSet_DeviceSetChanged(object sender, BaseDeviceSet e)
        {
            // Ignores events and messages that arrive after this component is destroyed.
            if (IsDestroyed) return;
            UpdateModel();
        }

        void IHandle<UserDataChangedMessage>.Handle(UserDataChangedMessage message)
        {
            if (IsDestroyed) return;
            UpdateModel();
        }

        void IHandle<UserRefreshedMessage>.Handle(UserRefreshedMessage message)
        {
            if (IsDestroyed) return;
            UpdateModel();
        }
    }
}
