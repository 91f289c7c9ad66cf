/*
 * Fills the avatar setup main screen with the current user's appearance and keeps it current.
 * Awake resolves the managers from IoC and takes the AvatarSetupMainScreenBase component from the
 * same object. Start sets up the 3D model once, then fills the preset, body type and bike items.
 * The item refresh runs again on user data change or refresh messages and, for the bike item, on
 * bike device set changes, but the model itself is set only in Start. Buttons call
 * OpenSelectorScreen to push the matching selector screen.
 */
namespace Sydenor.UI.UserProfile.AvatarSetup
{
    public class AvatarSetupMainScreenController : Sydenor.UI.Common.Screens.BaseScreenController, Caliburn.Micro.IHandle<Sydenor.Backend.User.UserDataChangedMessage>, Caliburn.Micro.IHandle, Caliburn.Micro.IHandle<Sydenor.Backend.User.UserRefreshedMessage>
    {
        public enum SelectorType
        {
            Preset,
            BodyType,
            Bike
        }

        /// <summary>
        /// Fetched from userManager on every access, so each read sees the latest user data.
        /// </summary>
        private Sydenor.Backend.User.UserData User
        {
            get
            {
                return userManager.GetUser();
            }
        }

        private Sydenor.Backend.User.Settings.BikeType BikeType
        {
            get
            {
                // Falls back to Road when there is no bike device set or it has no bike type.
                return deviceSetManager.BikeDeviceSet?.BikeType ?? Sydenor.Backend.User.Settings.BikeType.Road;
            }
        }

        private AvatarSetupMainScreenBase screen;
        private Sydenor.Backend.User.IUserManager userManager;
        private Sydenor.Backend.AR.ARManager arManager;
        private Sydenor.Backend.DeviceSet.DeviceSetManager deviceSetManager;

        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("model_setup");
            userManager = Caliburn.Micro.IoC.Get<Sydenor.Backend.User.IUserManager>(null);
            arManager = Caliburn.Micro.IoC.Get<Sydenor.Backend.AR.ARManager>(null);
            deviceSetManager = Caliburn.Micro.IoC.Get<Sydenor.Backend.DeviceSet.DeviceSetManager>(null);
            screen = GetComponent<AvatarSetupMainScreenBase>();
            // The handler is attached only if a bike device set exists at Awake. A set that
            // appears later is not observed. OnDestroy detaches from whatever set exists at that
            // time.
            if (deviceSetManager.BikeDeviceSet != null)
            {
                deviceSetManager.BikeDeviceSet.DeviceSetChanged += BikeDeviceSet_DeviceSetChanged;
            }
        }

        protected override void Start()
        {
            base.Start();
            InitModel();
            SetUserItems();
        }

        protected override void OnDestroy()
        {
            if (deviceSetManager.BikeDeviceSet != null)
            {
                deviceSetManager.BikeDeviceSet.DeviceSetChanged -= BikeDeviceSet_DeviceSetChanged;
            }
            base.OnDestroy();
        }

        public void OpenSelectorScreen(SelectorType selectorType, AvatarSetupMainScreenButton buttonToUpdate)
        {
            // This local holds the new selector screen and is separate from the screen field.
            PeldaRia.UI.UIScreen screen = null;
            switch (selectorType)
            {
                case SelectorType.Preset:
                    screen = PeldaRia.UI.UIScreen.CreateScreen<Preset.SelectPresetScreenBase, Preset.SelectPresetScreenDesktop, Preset.SelectPresetScreenBase, Preset.SelectPresetScreenDesktop>();
                    break;
                case SelectorType.BodyType:
                    screen = PeldaRia.UI.UIScreen.CreateScreen<BodyType.SelectBodyTypeScreenBase, BodyType.SelectBodyTypeScreenDesktop, BodyType.SelectBodyTypeScreenBase, BodyType.SelectBodyTypeScreenDesktop>();
                    break;
                case SelectorType.Bike:
                    screen = PeldaRia.UI.UIScreen.CreateScreen<Bike.SelectBikeScreenBase, Bike.SelectBikeScreenDesktop, Bike.SelectBikeScreenBase, Bike.SelectBikeScreenDesktop>();
                    break;
            }
            // A selector type without a case leaves screen null, so nothing is pushed.
            if (screen != null)
            {
                ScreensController.Push(screen);
            }
        }

        private void InitModel()
        {
            // Skin and jersey colours are stored as hex strings on the user and parsed here.
            UnityEngine.Color skinColor = Sydenor.Utils.ColorUtils.FromHex(User.SkinColor);
            UnityEngine.Color jerseyColor = Sydenor.Utils.ColorUtils.FromHex(User.JerseyColor);
            screen.InitModel(User.Gender, skinColor, jerseyColor, User.JerseyId, BikeType);
        }

        private void SetUserItems()
        {
            SetPresetItem();
            SetBodyTypeItem();
            SetBikeItem();
        }

        /// <summary>
        /// The preset name is looked up only for the cycling profile; other profiles show a null
        /// name. A cached jersey list is used directly. Without one, the item is shown first with a
        /// null name, and the name is filled in once the list has been fetched.
        /// </summary>
        private async void SetPresetItem()
        {
            string presetName = null;
            UnityEngine.Color jerseyColor = Sydenor.Utils.ColorUtils.FromHex(User.JerseyColor);
            if (userManager.GetSettings().SelectedSportProfile == Sydenor.Backend.User.Settings.SportProfile.Cycling)
            {
                System.Collections.Generic.IReadOnlyList<Sydenor.Backend.AR.ARJerseyData> jerseys = arManager.GetCachedJerseyList();
                if (jerseys == null)
                {
                    screen.SetPresetItem(presetName, jerseyColor);
                    jerseys = await arManager.GetJerseyList();
                    // The await can outlast the screen, so the method stops if this controller was
                    // destroyed meanwhile.
                    if (IsDestroyed)
                    {
                        return;
                    }
                }
                if (jerseys != null)
                {
                    // An id that is not in the list gives a null name.
                    presetName = GetPresetName(jerseys, User.JerseyId);
                }
            }
            screen.SetPresetItem(presetName, jerseyColor);
        }

        private void SetBikeItem()
        {
            // For running, the bike item is left as it is.
            if (SelectedSportProfile == Sydenor.Backend.User.Settings.SportProfile.Running)
            {
                return;
            }
            string bikeTypeTitle = GetBikeTypeTitle(BikeType);
            screen.SetBikeItem(bikeTypeTitle);
        }

        private void SetBodyTypeItem()
        {
            string bodyTypeTitle = GetBodyTypeTitle(User.Gender);
            UnityEngine.Color skinColor = Sydenor.Utils.ColorUtils.FromHex(User.SkinColor);
            screen.SetBodyTypeItem(bodyTypeTitle, skinColor);
        }

        private string GetBodyTypeTitle(Sydenor.Backend.User.UserGender gender)
        {
            // Any gender other than Female gets the male title.
            string key = (gender == Sydenor.Backend.User.UserGender.Female) ? "userProfileGenderFemale" : "userProfileGenderMale";
            return I18n.Other.Get(key);
        }

        private string GetBikeTypeTitle(Sydenor.Backend.User.Settings.BikeType bikeType)
        {
            // Any bike type other than Road gets the time trial title.
            string key = (bikeType == Sydenor.Backend.User.Settings.BikeType.Road) ? "bikeSelectionRoadBikeTitle" : "bikeSelectionTimeTrialBikeTitle";
            return I18n.Other.Get(key);
        }

        private string GetPresetName(System.Collections.Generic.IReadOnlyList<Sydenor.Backend.AR.ARJerseyData> presets, int presetId)
        {
            // Linear search that returns the first jersey with a matching Id, or null when none
            // matches.
            foreach (Sydenor.Backend.AR.ARJerseyData presetData in presets)
            {
                if (presetData.Id == presetId)
                {
                    return presetData.Name;
                }
            }
            return null;
        }

        private void BikeDeviceSet_DeviceSetChanged(object sender, Sydenor.Backend.DeviceSet.BaseDeviceSet e)
        {
            // Events can still arrive after destruction, so the screen is only touched while this
            // controller is alive.
            if (!IsDestroyed)
            {
                SetBikeItem();
            }
        }

        /// <summary>
        /// Both user messages refresh the three items but do not rebuild the model.
        /// </summary>
        void Caliburn.Micro.IHandle<Sydenor.Backend.User.UserDataChangedMessage>.Handle(Sydenor.Backend.User.UserDataChangedMessage message)
        {
            if (!IsDestroyed)
            {
                SetUserItems();
            }
        }

        void Caliburn.Micro.IHandle<Sydenor.Backend.User.UserRefreshedMessage>.Handle(Sydenor.Backend.User.UserRefreshedMessage message)
        {
            if (!IsDestroyed)
            {
                SetUserItems();
            }
        }
    }
}
