/*
 * Lets the user choose between the Road and TimeTrial bike types, holding the choice locally while
 * the screen is open. SetBike updates the preview on the screen. Only on close is the selection
 * written to the bike device set and the bike weight recalculated. With no bike device set, reads
 * give Road and writes are ignored.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.UserProfile.AvatarSetup.Bike
{
    public class SelectBikeScreenController : BaseScreenController
    {
        /// <summary>
        /// Only these two types are offered, in this order; the screen's item indices refer to this
        /// list.
        /// </summary>
        private readonly List<BikeType> bikeList = new List<BikeType>()
        {
            BikeType.Road,
            BikeType.TimeTrial
        };

        private SelectBikeScreenBase screen;
        private BikeType selectedBike;
        private DeviceSetManager deviceSetManager;
        private IUserManager userManager;

        private BikeType BikeType
        {
            // Falls back to Road when no bike device set exists; the setter does nothing in that
            // case.
            get => deviceSetManager.BikeDeviceSet?.BikeType ?? BikeType.Road;
            set
            {
                if (deviceSetManager.BikeDeviceSet == null)
                {
                    return;
                }
                
                deviceSetManager.BikeDeviceSet.BikeType = value;
            }
        }

        public UserGender UserGender => userManager.GetUser().Gender;

        protected override void Awake()
        {
            base.Awake();

            screen = GetComponent<SelectBikeScreenBase>();
            deviceSetManager = IoC.Get<DeviceSetManager>();
            userManager = IoC.Get<IUserManager>();
        }

        protected override void Start()
        {
            base.Start();

            // Copies the stored type into the local selection before the list is shown.
            selectedBike = BikeType;

            InitBikeList();
        }

        public override void OnClose()
        {
            base.OnClose();

            SaveChanges();
        }

        private void InitBikeList()
        {
            screen.SetData(bikeList);
            // IndexOf returns -1 if the stored type is not in bikeList.
            screen.SetSelectedItem(bikeList.IndexOf(selectedBike));
            screen.ScrollToSelectedItem();
            screen.SetBike(selectedBike);
        }

        public void SetBike(BikeType bike)
        {
            // Reselecting the current bike returns early, so the preview is not set again.
            if (bike == selectedBike)
            {
                return;
            }

            selectedBike = bike;

            screen.SetBike(bike);
        }

        private void SaveChanges()
        {
            // Nothing is written when the selection still matches the stored type, for example
            // when closing without a change. Otherwise the weight is derived from the BikeType
            // getter after the assignment.
            if (selectedBike == BikeType)
            {
                return;
            }

            BikeType = selectedBike;
            DeviceEnvironment.GetInstance().BikeWeight = BikeTypeExtension.BikeWeight(BikeType);
        }
    }
}
